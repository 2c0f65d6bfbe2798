// Stand-in for the Microsoft Excel COM interop types (Excel is a host program that can't be had here); only the members called.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Unlike the interop's, this interface has no CoClass, so new Application() won't compile.
    /// </summary>
    public interface Application
    {
        bool Visible { get; set; }
        int Hwnd { get; }
        Workbooks Workbooks { get; }
        dynamic International { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    public interface _Workbook
    {
        Application Application { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        /// <summary>
        /// These arguments are optional in the interop; here all three must be passed.
        /// </summary>
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets
    {
        dynamic this[object Index] { get; }
    }

    public interface Worksheet
    {
        Range Cells { get; }
        Range UsedRange { get; }
    }

    public interface Range
    {
        dynamic this[object RowIndex, object ColumnIndex] { get; set; }
        Range Columns { get; }
        Range Rows { get; }
        Range EntireColumn { get; }
        int Count { get; }
        Font Font { get; }
        dynamic Value2 { get; set; }
        dynamic NumberFormat { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic AutoFit();
    }

    public interface Font
    {
        dynamic Bold { get; set; }
    }

    public enum Constants
    {
        xlLeft = -4131
    }

    public enum XlApplicationInternational
    {
        xlGeneralFormatName = 26
    }
}
