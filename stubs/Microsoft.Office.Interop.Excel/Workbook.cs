// Stands in for the Workbook and Sheets of Microsoft.Office.Interop.Excel (Excel's COM interop): one
// NPOI XSSFWorkbook in memory, written to and read from .xlsx files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly Application App;
        internal readonly XSSFWorkbook Book;
        /// <summary>One cell style per distinct (bold, wrap, alignment, number format), reused: a
        /// style per cell would pass the .xlsx limit of 64,000 styles on large datasets.</summary>
        private readonly Dictionary<(bool, bool, HorizontalAlignment, short), ICellStyle> styles = new Dictionary<(bool, bool, HorizontalAlignment, short), ICellStyle>();
        private IFont boldFont;

        internal Workbook(Application app, XSSFWorkbook book, string name)
        {
            App = app;
            Book = book;
            Name = name;
            Worksheets = new Sheets(this);
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                Worksheets.Items.Add(new Worksheet(this, book.GetSheetAt(i)));
            }
            styles[StyleKey(book.GetCellStyleAt(0))] = book.GetCellStyleAt(0);
        }

        public string Name { get; private set; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Microsoft.Vbe.Interop.VBProject VBProject { get; } = new Microsoft.Vbe.Interop.VBProject();

        /// <summary>Writes the workbook as .xlsx, overwriting an existing file without asking.</summary>
        public void SaveAs(object Filename)
        {
            string path = Filename.ToString();
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Book.Write(stream, true);
            }
            Name = Path.GetFileName(path);
        }

        /// <summary>Removes the workbook from its Application. It is never saved.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            App.Workbooks.Items.Remove(this);
        }

        /// <summary>Records a pivot table named TableName on the destination's sheet (state only).</summary>
        public dynamic PivotTableWizard(object SourceType = null, object SourceData = null, object TableDestination = null,
            object TableName = null, object RowGrand = null, object ColumnGrand = null, object SaveData = null, object HasAutoFormat = null)
        {
            Range destination = (Range)TableDestination;
            PivotTable table = new PivotTable();
            destination.Sheet.Pivots[TableName.ToString()] = table;
            return table;
        }

        internal (bool Bold, bool Wrap, HorizontalAlignment Align, short Format) StyleKey(ICellStyle style)
        {
            return (Book.GetFontAt(style.FontIndex).IsBold, style.WrapText, style.Alignment, style.DataFormat);
        }

        internal ICellStyle Style((bool Bold, bool Wrap, HorizontalAlignment Align, short Format) key)
        {
            if (!styles.TryGetValue(key, out ICellStyle style))
            {
                style = Book.CreateCellStyle();
                style.WrapText = key.Wrap;
                style.Alignment = key.Align;
                style.DataFormat = key.Format;
                if (key.Bold)
                {
                    if (boldFont == null)
                    {
                        boldFont = Book.CreateFont();
                        boldFont.IsBold = true;
                    }
                    style.SetFont(boldFont);
                }
                styles[key] = style;
            }
            return style;
        }
    }

    /// <summary>The sheets of a workbook in tab order (Worksheets and Sheets are the same).</summary>
    public class Sheets
    {
        private readonly Workbook workbook;
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count => Items.Count;

        /// <summary>The sheet at a 1-based position.</summary>
        public dynamic this[object Index]
        {
            get { return Items[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new sheet Sheet&lt;n&gt; after After or before Before; with neither, at the end.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int position = Items.Count;
            if (!Application.IsMissing(After))
            {
                position = Items.IndexOf((Worksheet)After) + 1;
            }
            else if (!Application.IsMissing(Before))
            {
                position = Items.IndexOf((Worksheet)Before);
            }
            int n = Items.Count + 1;
            while (Items.Any(s => string.Equals(s.Name, "Sheet" + n, StringComparison.OrdinalIgnoreCase)))
            {
                n++;
            }
            Worksheet sheet = new Worksheet(workbook, workbook.Book.CreateSheet("Sheet" + n));
            workbook.Book.SetSheetOrder(sheet.Name, position);
            Items.Insert(position, sheet);
            return sheet;
        }
    }

    /// <summary>A pivot table recorded by PivotTableWizard: state only.</summary>
    public class PivotTable
    {
        public bool InGridDropZones { get; set; }
        public bool SmallGrid { get; set; }
        public bool ShowTableStyleRowStripes { get; set; }
        public dynamic TableStyle2 { get; set; }

        /// <summary>The report layout only shows in Excel: nothing to do here.</summary>
        public void Format(XlPivotFormatType Format)
        {
        }
    }
}
