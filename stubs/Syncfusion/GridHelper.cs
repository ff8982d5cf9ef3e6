// Stands in for Syncfusion's GridHelper: the grid's generated rows and redrawing one of them.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    /// <summary>A row the grid has generated: its place in the view and the record it shows.</summary>
    public class DataRowBase
    {
        public int RowIndex { get; internal set; }
        public int Index { get; internal set; }
        public object RowData { get; internal set; }
    }

    public class RowGenerator
    {
        public List<DataRowBase> Items { get; } = new List<DataRowBase>();
    }

    public static class GridHelper
    {
        public static RowGenerator GetRowGenerator(SfDataGrid grid)
        {
            var generator = new RowGenerator();
            foreach (DataGridRow row in Descendants(grid).OfType<DataGridRow>())
            {
                int index = row.GetIndex();
                generator.Items.Add(new DataRowBase { RowIndex = index, Index = index, RowData = row.Item });
            }
            return generator;
        }

        /// <summary>
        /// Reads every binding of the row at this index again from its record, and has its
        /// template cells choose their templates again.
        /// </summary>
        public static void UpdateDataRow(SfDataGrid grid, int index)
        {
            if (!(grid.ItemContainerGenerator.ContainerFromIndex(index) is DataGridRow row))
                return;
            foreach (DependencyObject element in Descendants(row).Prepend(row).ToList())
            {
                LocalValueEnumerator values = element.GetLocalValueEnumerator();
                while (values.MoveNext())
                    BindingOperations.GetBindingExpressionBase(element, values.Current.Property)?.UpdateTarget();
                if (element is ContentPresenter cell && cell.ContentTemplateSelector != null)
                {
                    DataTemplateSelector selector = cell.ContentTemplateSelector;
                    cell.ContentTemplateSelector = null;
                    cell.ContentTemplateSelector = selector;
                }
            }
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (DependencyObject below in Descendants(child))
                    yield return below;
            }
        }
    }
}
