// Stands in for Syncfusion's Ribbon, RibbonTab, RibbonBar and RibbonButton.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>Tab strip holding RibbonTabs; each tab's Header (or Caption) is its tab title.</summary>
    public class Ribbon : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (item is RibbonTab tab && element is TabItem container && container != item)
                container.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Header") { Source = tab });
        }
    }

    /// <summary>One ribbon page; its children (RibbonBars) are its items, laid out in a row.</summary>
    public class RibbonTab : HeaderedItemsControl
    {
        static RibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
        }

        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }

    /// <summary>A group of ribbon buttons with its Header shown under them.</summary>
    public class RibbonBar : HeaderedItemsControl
    {
        static RibbonBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(typeof(RibbonBar)));
        }
    }

    public class RibbonButton : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(RibbonButton),
            new PropertyMetadata(null, (d, e) => ((RibbonButton)d).Content = e.NewValue));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
