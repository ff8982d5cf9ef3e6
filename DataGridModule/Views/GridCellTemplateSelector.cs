using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DataGridModule.Views
{
    public class GridCellTemplateSelector : DataTemplateSelector
    {
        private string cellType;

        public string CellType
        {
            get { return cellType; }
            set { cellType = value; }
        }

        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            var element = item as DataGridElement;

            if (element == null)
            {
                // Items that aren't a DataGridElement, including null, fall back to the base
                // selector.
                return base.SelectTemplate(item, container);
            }

            // Either field equal to "std" is enough; ParType "x" with DynamicParType "std" still
            // gets the text template.
            if (element.ParType == "std" || element.DynamicParType == "std")
            {
                return (container as FrameworkElement).FindResource("CellTemplateText") as DataTemplate;
            }

            // Every other element, including one whose two type fields are both null, gets the
            // combo template from the container's resources.
            return (container as FrameworkElement).FindResource("CellTemplateCombo") as DataTemplate;
        }
    }
}
