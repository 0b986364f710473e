// Stands in for the Worksheet of Microsoft.Office.Interop.Excel (Excel's COM interop): one NPOI
// sheet. Hyperlinks are real; charts are state only, exported as blank placeholder pictures, and the
// background picture only shows in Excel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        internal readonly Workbook Book;
        internal readonly ISheet Sheet;
        internal readonly Dictionary<string, PivotTable> Pivots = new Dictionary<string, PivotTable>();
        private readonly ChartObjects chartObjects = new ChartObjects();

        internal Worksheet(Workbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
            Hyperlinks = new Hyperlinks(this);
            Range = new RangeIndexer(this);
        }

        /// <summary>The sheet's tab name. Like Excel, refuses more than 31 characters, any of
        /// : \ / ? * [ ], and a name another sheet of the workbook has.</summary>
        public string Name
        {
            get => Sheet.SheetName;
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0
                    || Book.Worksheets.Items.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("The sheet name '" + value + "' is not valid or is already taken.");
                }
                Book.Book.SetSheetName(Book.Book.GetSheetIndex(Sheet), value);
            }
        }

        public Application Application => Book.App;
        public Hyperlinks Hyperlinks { get; }
        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns, Microsoft.Office.Interop.Excel.Range.Kind.Cells);
        public Range Columns => new Range(this, 1, 1, MaxRows, MaxColumns, Microsoft.Office.Interop.Excel.Range.Kind.Columns);

        /// <summary>Range["A1"], Range["A1:C3"], Range["B:B"], Range[cell1, cell2].</summary>
        public RangeIndexer Range { get; }

        /// <summary>From the first to the last row and column that hold a value (A1 on an empty sheet).</summary>
        public Range UsedRange
        {
            get
            {
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 1, c2 = 1;
                foreach (ICell cell in ValueCells())
                {
                    r1 = Math.Min(r1, cell.RowIndex + 1);
                    c1 = Math.Min(c1, cell.ColumnIndex + 1);
                    r2 = Math.Max(r2, cell.RowIndex + 1);
                    c2 = Math.Max(c2, cell.ColumnIndex + 1);
                }
                return r1 == int.MaxValue ? new Range(this, 1, 1, 1, 1) : new Range(this, r1, c1, r2, c2);
            }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range first = ToRange(Cell1);
            if (Application.IsMissing(Cell2))
            {
                return first;
            }
            Range second = ToRange(Cell2);
            return new Range(this, Math.Min(first.Row1, second.Row1), Math.Min(first.Column1, second.Column1),
                Math.Max(first.Row2, second.Row2), Math.Max(first.Column2, second.Column2));
        }

        /// <summary>Removes the sheet. A workbook keeps at least one sheet, as in Excel.</summary>
        public void Delete()
        {
            if (Book.Worksheets.Count == 1)
            {
                throw new InvalidOperationException("A workbook must contain at least one worksheet.");
            }
            Book.Book.RemoveSheetAt(Book.Book.GetSheetIndex(Sheet));
            Book.Worksheets.Items.Remove(this);
        }

        public dynamic ChartObjects()
        {
            return chartObjects;
        }

        /// <summary>The picture only shows in Excel: nothing to do here.</summary>
        public void SetBackgroundPicture(string Filename)
        {
        }

        public dynamic PivotTables(object Index)
        {
            return Pivots[Index.ToString()];
        }

        internal IEnumerable<ICell> ValueCells()
        {
            System.Collections.IEnumerator rows = Sheet.GetRowEnumerator();
            while (rows.MoveNext())
            {
                foreach (ICell cell in ((IRow)rows.Current).Cells)
                {
                    if (cell.CellType != CellType.Blank && !(cell.CellType == CellType.String && cell.StringCellValue.Length == 0))
                    {
                        yield return cell;
                    }
                }
            }
        }

        internal ICell GetCell(int row, int column, bool create)
        {
            IRow sheetRow = Sheet.GetRow(row - 1) ?? (create ? Sheet.CreateRow(row - 1) : null);
            return sheetRow?.GetCell(column - 1) ?? (create ? sheetRow.CreateCell(column - 1) : null);
        }

        private static readonly Regex Address = new Regex(@"^\$?([A-Za-z]{0,3})\$?([0-9]*)$");

        /// <summary>A Range as it is, or an A1 address ("A1", "A1:C3", "B:B", "3:3", with or without $).</summary>
        private Range ToRange(object cell)
        {
            if (cell is Range range)
            {
                return range;
            }
            string[] parts = cell.ToString().Split(':');
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
            foreach (string part in parts)
            {
                Match match = Address.Match(part.Trim());
                if (!match.Success || match.Length == 0)
                {
                    throw new ArgumentException("'" + cell + "' is not a cell address.");
                }
                int column = 0;
                foreach (char letter in match.Groups[1].Value.ToUpperInvariant())
                {
                    column = column * 26 + letter - 'A' + 1;
                }
                int row = match.Groups[2].Value.Length > 0 ? int.Parse(match.Groups[2].Value) : 0;
                // A part without a row number is a whole column, one without letters a whole row.
                r1 = Math.Min(r1, row == 0 ? 1 : row);
                r2 = Math.Max(r2, row == 0 ? MaxRows : row);
                c1 = Math.Min(c1, column == 0 ? 1 : column);
                c2 = Math.Max(c2, column == 0 ? MaxColumns : column);
            }
            return new Range(this, r1, c1, r2, c2);
        }

        /// <summary>The indexed property Worksheet.Range[Cell1, Cell2].</summary>
        public class RangeIndexer
        {
            private readonly Worksheet sheet;

            internal RangeIndexer(Worksheet sheet)
            {
                this.sheet = sheet;
            }

            public Range this[object Cell1, object Cell2 = null] => sheet.get_Range(Cell1, Cell2);
        }
    }

    public class Hyperlinks
    {
        private readonly Worksheet sheet;

        internal Hyperlinks(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The anchor cell shows TextToDisplay (else the address) and links to the address:
        /// a URL when it holds "://", a file otherwise.</summary>
        public dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            Range anchor = (Range)Anchor;
            ICell cell = sheet.GetCell(anchor.Row1, anchor.Column1, true);
            cell.SetCellValue(Application.IsMissing(TextToDisplay) ? Address : TextToDisplay.ToString());
            IHyperlink link = sheet.Book.Book.GetCreationHelper().CreateHyperlink(Address.Contains("://") ? HyperlinkType.Url : HyperlinkType.File);
            link.Address = Address;
            cell.Hyperlink = link;
            return link;
        }
    }

    // Excel is the renderer and is not rebuilt: charts are kept as state, and Export writes a blank
    // (white) placeholder picture of the chart's size.
    public class ChartObjects
    {
        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            return new ChartObject { Chart = { Width = (int)Width, Height = (int)Height } };
        }
    }

    public class ChartObject
    {
        public Chart Chart { get; } = new Chart();

        public void Activate()
        {
        }
    }

    public class Chart
    {
        private readonly SeriesCollection series = new SeriesCollection();
        internal int Width = 480, Height = 288;

        public XlChartType ChartType { get; set; }

        public dynamic SeriesCollection()
        {
            return series;
        }

        /// <summary>No chart is drawn here: writes a blank (white) PNG of the chart's size and returns true.</summary>
        public bool Export(string Filename, object FilterName = null, object Interactive = null)
        {
            using (Bitmap picture = new Bitmap(Width, Height))
            {
                using (Graphics graphics = Graphics.FromImage(picture))
                {
                    graphics.Clear(Color.White);
                }
                picture.Save(Filename, ImageFormat.Png);
            }
            return true;
        }
    }

    public class SeriesCollection
    {
        public Series NewSeries()
        {
            return new Series();
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public dynamic XValues { get; set; }
        public dynamic Values { get; set; }
    }
}
