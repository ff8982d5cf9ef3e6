// Stands in for Syncfusion's SfAccordion and SfAccordionItem: expanders of which one is open at a time.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class SfAccordion : ItemsControl
    {
        public SfAccordion()
        {
            AddHandler(Expander.ExpandedEvent, new RoutedEventHandler(OnItemExpanded));
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is SfAccordionItem;

        protected override DependencyObject GetContainerForItemOverride() => new SfAccordionItem();

        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanders nested inside an item's content are not this accordion's items.
            if (!(e.OriginalSource is SfAccordionItem opened) || ItemsControlFromItemContainer(opened) != this)
                return;
            foreach (object item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is SfAccordionItem other && other != opened)
                    other.IsExpanded = false;
            }
        }
    }

    public class SfAccordionItem : Expander
    {
    }
}
