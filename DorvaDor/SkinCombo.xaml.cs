using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.SfSkinManager;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;

namespace DorvaDor
{
    /// <summary>
    /// Lets the user pick the visual style applied to the main window
    /// </summary>
    public partial class SkinCombo : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkinCombo"/> class.
        /// </summary>
        public SkinCombo()
        {
            InitializeComponent();            
        }       

        /// <summary>
        /// Handles the SelectionChanged event of the ComboBoxAdv control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Syncfusion.Windows.Tools.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxAdv_SelectionChanged(object sender, Syncfusion.Windows.Tools.Controls.SelectionChangedEventArgs e)
        {
            // Only the first entry in the application's window collection is restyled. With no
            // windows open, the selection is ignored.
            WindowCollection openWindows = Application.Current.Windows;
            if (openWindows.Count> 0)
            {
                var window = openWindows[0];
                var comboBox = sender as ComboBoxAdv;
                ComboBoxItemAdv comboItem;
                if (comboBox != null && comboBox.SelectedItem != null)
                {
                    comboItem = comboBox.SelectedItem as ComboBoxItemAdv;
                    // The item's text must match a VisualStyles member name exactly, because this
                    // Enum.Parse overload is case-sensitive and throws for any other text.
                    SfSkinManager.SetVisualStyle(window, (VisualStyles)System.Enum.Parse(typeof(VisualStyles), comboItem.Content.ToString()));
                }
            }
        }
    }
}
