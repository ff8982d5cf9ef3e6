// Stands in for Syncfusion's ComboBoxAdv, ComboBoxItemAdv and the SelectionChangedEventArgs they raise.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>A ComboBox whose SelectionChanged hands out the Syncfusion event arguments.</summary>
    public class ComboBoxAdv : ComboBox
    {
        public new event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ComboBoxItem;

        protected override DependencyObject GetContainerForItemOverride() => new ComboBoxItemAdv();
    }

    public class ComboBoxItemAdv : ComboBoxItem
    {
    }
}
