// Stands in for Syncfusion's ColumnChooser window and the grid's column drag-drop controllers.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>A tool window listing the grid's columns; unticking a column hides it.</summary>
    public class ColumnChooser : Window
    {
        private readonly SfDataGrid grid;
        private readonly StackPanel list = new StackPanel();

        public ColumnChooser(SfDataGrid grid)
        {
            this.grid = grid;
            Title = "Column Chooser";
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Content = new ScrollViewer { Content = list };
            Refresh();
        }

        public void Refresh()
        {
            list.Children.Clear();
            foreach (DataGridColumn column in grid.Columns)
            {
                var box = new CheckBox { Content = column.Header?.ToString(), IsChecked = column.Visibility == Visibility.Visible, Margin = new Thickness(4) };
                box.Checked += (s, e) => column.Visibility = Visibility.Visible;
                box.Unchecked += (s, e) => column.Visibility = Visibility.Collapsed;
                list.Children.Add(box);
            }
        }
    }

    /// <summary>Lets the user drag the grid's column headers to reorder them.</summary>
    public class GridColumnDragDropController
    {
        public GridColumnDragDropController(SfDataGrid grid)
        {
            Grid = grid;
            grid.CanUserReorderColumns = true;
        }

        protected SfDataGrid Grid { get; }
    }

    /// <summary>Keeps a ColumnChooser's list in step with the grid's columns.</summary>
    public class GridColumnChooserController : GridColumnDragDropController
    {
        public GridColumnChooserController(SfDataGrid grid, ColumnChooser chooser) : base(grid)
        {
            grid.Columns.CollectionChanged += (s, e) => chooser.Refresh();
        }
    }
}
