// Stand-in for Microsoft Excel's automation interface (Microsoft.Office.Interop.Excel): Excel and COM
// cannot run here and the interop assembly is not served, so this plain stand-in has only the members
// the program calls and hands the cells on to ClosedXML. Excel leaves a visible workbook open for the
// user; here each Application made visible is kept in Application.Shown, where tests reach its
// workbooks, and at process exit each of their workbooks is saved in the working folder as BookN.xlsx,
// N being the first number not taken there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }
    public enum XlVAlign { xlVAlignCenter = -4108 }

    public class Application
    {
        public static readonly List<Application> Shown = new List<Application>();
        internal static int BooksMade;

        static Application()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                foreach (Workbook book in Shown.SelectMany(app => app.Workbooks))
                {
                    string file = Path.GetFullPath(book.Name + ".xlsx");
                    book.Contents.SaveAs(file);
                    Console.WriteLine("Excel stand-in: workbook saved as {0}", file);
                }
            };
        }
        public Application() { Workbooks = new Workbooks(this); }
        public Workbooks Workbooks { get; }
        public int SheetsInNewWorkbook { get; set; } = 1;
        public bool Visible
        {
            get { return Shown.Contains(this); }
            set { if (value && !Visible) { Shown.Add(this); } }
        }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        readonly Application application;
        readonly List<Workbook> books = new List<Workbook>();
        internal Workbooks(Application application) { this.application = application; }

        public Workbook Add(object Template = null)
        {
            string name;
            do { name = "Book" + ++Application.BooksMade; } while (File.Exists(name + ".xlsx"));
            var book = new Workbook(new XLWorkbook(), name, books);
            for (int i = 0; i < application.SheetsInNewWorkbook; i++) { book.Worksheets.Add(); }
            return book;
        }
        public Workbook Open(string Filename)
        {
            return new Workbook(new XLWorkbook(Filename), Path.GetFileNameWithoutExtension(Filename), books);
        }
        public IEnumerator<Workbook> GetEnumerator() { return books.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Workbook
    {
        readonly List<Workbook> owner;
        internal Workbook(XLWorkbook contents, string name, List<Workbook> owner)
        {
            Contents = contents;
            Name = name;
            Worksheets = new Sheets(contents);
            this.owner = owner;
            owner.Add(this);
        }
        /// <summary>The ClosedXML workbook that holds the cells.</summary>
        public XLWorkbook Contents { get; }
        public string Name { get; }
        public Sheets Worksheets { get; }
        public Sheets Sheets { get { return Worksheets; } }
        public void Close(object SaveChanges = null)
        {
            owner.Remove(this);
            Contents.Dispose();
        }
    }

    public class Sheets
    {
        readonly XLWorkbook book;
        int added;
        internal Sheets(XLWorkbook book) { this.book = book; }

        /// <summary>Counts from 1, as Excel does.</summary>
        public Worksheet this[int index] { get { return new Worksheet(book.Worksheet(index)); } }
        /// <summary>
        /// Excel puts a new sheet before the active one, which is the one added last: here it goes first.
        /// </summary>
        public Worksheet Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            return new Worksheet(book.Worksheets.Add("Sheet" + ++added, 1));
        }
    }

    public class Worksheet
    {
        readonly IXLWorksheet sheet;
        internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }

        public string Name { get { return sheet.Name; } set { sheet.Name = value; } }
        public void Delete() { sheet.Delete(); }
        /// <summary>Indexed with an address: Range["A1"] or Range["A1:U1"].</summary>
        public Range Range { get { return new Range(sheet.AsRange()); } }
        public Range UsedRange { get { return new Range(sheet.RangeUsed() ?? sheet.Range("A1")); } }
        public Range Columns { get { return UsedRange.Columns; } }
        public Range Rows { get { return UsedRange.Rows; } }
    }

    public class Range
    {
        enum Kind { Cells, Rows, Columns }
        readonly IXLRange cells;
        readonly Kind kind;
        internal Range(IXLRange cells) : this(cells, Kind.Cells) { }
        Range(IXLRange cells, Kind kind) { this.cells = cells; this.kind = kind; }

        IXLRows SheetRows { get { return cells.Worksheet.Rows(cells.RangeAddress.FirstAddress.RowNumber, cells.RangeAddress.LastAddress.RowNumber); } }
        IXLColumns SheetColumns { get { return cells.Worksheet.Columns(cells.RangeAddress.FirstAddress.ColumnNumber, cells.RangeAddress.LastAddress.ColumnNumber); } }

        public Range this[string address] { get { return new Range(cells.Worksheet.Range(address)); } }
        /// <summary>Counts from 1 within this range, as Excel does.</summary>
        public Range this[int row, int column] { get { return new Range(cells.Cell(row, column).AsRange()); } }
        public Range Cells { get { return new Range(cells); } }
        public Range Rows { get { return new Range(cells, Kind.Rows); } }
        public Range Columns { get { return new Range(cells, Kind.Columns); } }
        public int Count
        {
            get { return kind == Kind.Rows ? cells.RowCount() : kind == Kind.Columns ? cells.ColumnCount() : cells.RowCount() * cells.ColumnCount(); }
        }
        public void AutoFit()
        {
            if (kind == Kind.Rows) { SheetRows.AdjustToContents(); }
            else { SheetColumns.AdjustToContents(); }
        }

        /// <summary>A string starting with "=" is a formula, as in Excel; null empties the cells.</summary>
        public object Value2
        {
            set
            {
                if (value is string text && text.StartsWith("=")) { cells.FormulaA1 = text; }
                else { cells.Value = XLCellValue.FromObject(value); }
            }
        }
        /// <summary>The first cell's value as Excel shows it; "" for an empty cell.</summary>
        public string Text { get { return cells.FirstCell().GetFormattedString(); } }
        public Font Font { get { return new Font(cells.Style.Font); } }
        public double RowHeight { set { SheetRows.Height = value; } }
        public double ColumnWidth { set { SheetColumns.Width = value; } }
        public bool WrapText { set { cells.Style.Alignment.WrapText = value; } }
        public XlHAlign HorizontalAlignment
        {
            set { cells.Style.Alignment.Horizontal = value == XlHAlign.xlHAlignCenter ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Left; }
        }
        public XlVAlign VerticalAlignment { set { cells.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center; } }
    }

    public class Font
    {
        readonly IXLFont font;
        internal Font(IXLFont font) { this.font = font; }
        public bool Bold { set { font.Bold = value; } }
        public System.Drawing.Color Color { set { font.FontColor = XLColor.FromColor(value); } }
    }
}
