/*
 * Resolves a CommDebugViewModel and listens for its ShowPrintEH event. When that event is raised
 * and the grid has records, the grid is exported to an Excel 2013 workbook. A column chooser
 * window is then shown. It is created once and later made visible again, because closing it only
 * hides it.
 */
using Unity;
using PortModule.ViewModels;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Converter;
using Syncfusion.XlsIO;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PortModule.Views
{
    /// <summary>
    /// Interaction logic for CommDebugView.xaml
    /// </summary>
    public partial class CommDebugView : UserControl
    {
        /// <summary>
        /// Created on the first ShowPrintEH and kept for the life of the view.
        /// </summary>
        private ColumnChooser chooserWindow;

        public CommDebugView(IUnityContainer container)
        {
            InitializeComponent();
            this.DataContext = container.Resolve<CommDebugViewModel>();
            (this.DataContext as CommDebugViewModel).ShowPrintEH += doShowPrint;
        }

        private void OnDevicesDropDown(object sender, EventArgs e)
        {
            // The hub's device list is not observable, so it is read again each time it opens.
            CBDevicesList.Items.Refresh();
        }

        private void dataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
        }

        private void doShowPrint(object sender, EventArgs e)
        {
            if (dataGrid.View.Records.Count > 0)
            {
                ExcelExportingOptions opts = new ExcelExportingOptions();
                opts.ExcelVersion = ExcelVersion.Excel2013;
                var excelEngine = dataGrid.ExportToExcel(dataGrid.View, opts);
                var workBook = excelEngine.Excel.Workbooks[0];
                // The path is relative, so it resolves against the process's current directory.
                workBook.SaveAs("communicationDebug.xlsx");
            }

            if (chooserWindow == null)
            {
                chooserWindow = new ColumnChooser(dataGrid);
                // The chooser's own dictionaries and style are removed and replaced by the first
                // merged dictionary of mainGrid, which must have at least one.
                chooserWindow.Resources.MergedDictionaries.Clear();
                chooserWindow.ClearValue(System.Windows.FrameworkElement.StyleProperty);
                chooserWindow.Resources.MergedDictionaries.Add(this.mainGrid.Resources.MergedDictionaries[0]);
                // Connects column drag and drop between the grid and this chooser instance.
                dataGrid.GridColumnDragDropController = new GridColumnChooserController(dataGrid, chooserWindow);
                
                chooserWindow.Width = 200;
                chooserWindow.Height = 250;
                chooserWindow.Show();
                // Owner keeps the chooser above the hosting window.
                chooserWindow.Owner = Window.GetWindow(this);
                chooserWindow.Closing += chooserWindow_Closing;
            }
            else
                chooserWindow.Visibility = Visibility.Visible;
        }

        private void chooserWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps this instance, and the controller
            // bound to it, so the else branch can show it again.
            e.Cancel = true;
            chooserWindow.Visibility = Visibility.Hidden;
        }
    }
}
