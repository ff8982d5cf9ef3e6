// Stands in for Syncfusion's grid-to-Excel export (Syncfusion.UI.Xaml.Grid.Converter) and the XlsIO
// workbook it returns; the workbook is written with EPPlus.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using OfficeOpenXml;
using Syncfusion.Data;
using Syncfusion.XlsIO;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2007,
        Excel2010,
        Excel2013,
        Excel2016
    }

    /// <summary>Holds the workbooks an export made.</summary>
    public class ExcelEngine
    {
        internal ExcelEngine(Workbook workbook) { Excel = new ExcelApplication(workbook); }
        public ExcelApplication Excel { get; }
    }

    public class ExcelApplication
    {
        internal ExcelApplication(Workbook workbook) { Workbooks = new List<Workbook> { workbook }; }
        public IList<Workbook> Workbooks { get; }
    }

    public class Workbook
    {
        private readonly ExcelPackage package;

        internal Workbook(ExcelPackage package) { this.package = package; }

        /// <summary>Writes the workbook as an .xlsx file (a relative path is taken from the working directory).</summary>
        public void SaveAs(string fileName)
        {
            package.SaveAs(new FileInfo(Path.GetFullPath(fileName)));
        }
    }
}

namespace Syncfusion.UI.Xaml.Grid.Converter
{
    public class ExcelExportingOptions
    {
        /// <summary>Every version named here reads the .xlsx workbook that is written.</summary>
        public ExcelVersion ExcelVersion { get; set; } = ExcelVersion.Excel2013;
    }

    public static class GridExcelExportExtensions
    {
        /// <summary>
        /// One worksheet: a header row with the visible columns' headers in display order, then
        /// one row per record of the view with each column's MappingName (sort member) value.
        /// </summary>
        public static ExcelEngine ExportToExcel(this SfDataGrid grid, CollectionViewAdv view, ExcelExportingOptions options)
        {
            var package = new ExcelPackage();
            ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Sheet1");
            List<DataGridColumn> columns = grid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            for (int c = 0; c < columns.Count; c++)
                sheet.Cells[1, c + 1].Value = columns[c].Header?.ToString();
            int row = 2;
            foreach (object record in view.Records)
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    object value = ValueAt(record, columns[c].SortMemberPath);
                    sheet.Cells[row, c + 1].Value = CellValue(value);
                    if (value is System.DateTime)
                        sheet.Cells[row, c + 1].Style.Numberformat.Format = "yyyy-mm-dd hh:mm:ss.000";
                }
                row++;
            }
            return new ExcelEngine(new Workbook(package));
        }

        // Follows a dotted path of properties or fields.
        private static object ValueAt(object record, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            object value = record;
            foreach (string name in path.Split('.'))
            {
                if (value == null)
                    return null;
                PropertyInfo property = value.GetType().GetProperty(name);
                value = property != null ? property.GetValue(value) : value.GetType().GetField(name)?.GetValue(value);
            }
            return value;
        }

        // Numbers, text, dates and flags are written as they are; lists are joined, the rest written as text.
        private static object CellValue(object value)
        {
            if (value == null || (value is System.IConvertible && !(value is System.Enum)))
                return value;
            if (value is IEnumerable list)
                return string.Join(" ", list.Cast<object>());
            return value.ToString();
        }
    }
}
