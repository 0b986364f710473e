// Stands in for the Range of Microsoft.Office.Interop.Excel (Excel's COM interop): a rectangle of
// cells of one NPOI sheet, 1-based, seen as cells, rows or columns. Values, styles, auto-fit,
// filters, column moves and sorting work on the real cells.
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal enum Kind { Cells, Rows, Columns }

        internal readonly Worksheet Sheet;
        internal readonly int Row1, Column1, Row2, Column2;
        private readonly Kind view;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, Kind view = Kind.Cells)
        {
            Sheet = sheet;
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
            this.view = view;
        }

        private int RowCount => Row2 - Row1 + 1;
        private int ColumnCount => Column2 - Column1 + 1;

        /// <summary>[row, column]: that cell, counted from the top-left cell. [j]: the j-th column
        /// of a columns view, the j-th row of a rows view, else the j-th cell row by row. Setting
        /// it sets the cell's value.</summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get => At(RowIndex, ColumnIndex);
            set => At(RowIndex, ColumnIndex).SetValue((object)value);
        }

        public dynamic Value
        {
            get => GetValue();
            set => SetValue((object)value);
        }

        public dynamic Value2
        {
            set => SetValue((object)value);
        }

        public dynamic NumberFormat
        {
            set
            {
                short format = Sheet.Book.Book.CreateDataFormat().GetFormat((string)value);
                Restyle(k => (k.Bold, k.Wrap, k.Align, format));
            }
        }

        public Font Font => new Font(this);

        public dynamic WrapText
        {
            set
            {
                bool wrap = Convert.ToBoolean(value);
                Restyle(k => (k.Bold, wrap, k.Align, k.Format));
            }
        }

        public dynamic HorizontalAlignment
        {
            set
            {
                HorizontalAlignment align = Convert.ToInt32(value) == (int)XlHAlign.xlHAlignCenter ? NPOI.SS.UserModel.HorizontalAlignment.Center : NPOI.SS.UserModel.HorizontalAlignment.General;
                Restyle(k => (k.Bold, k.Wrap, align, k.Format));
            }
        }

        public Range Columns => new Range(Sheet, Row1, Column1, Row2, Column2, Kind.Columns);
        public Range Rows => new Range(Sheet, Row1, Column1, Row2, Column2, Kind.Rows);
        public Range Cells => new Range(Sheet, Row1, Column1, Row2, Column2);
        public Range EntireColumn => new Range(Sheet, 1, Column1, Worksheet.MaxRows, Column2, Kind.Columns);

        /// <summary>Columns on a columns view, rows on a rows view, cells otherwise.</summary>
        public int Count => view == Kind.Columns ? ColumnCount : view == Kind.Rows ? RowCount : (int)Math.Min(int.MaxValue, (long)RowCount * ColumnCount);

        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            int rows = Application.IsMissing(RowSize) ? RowCount : Convert.ToInt32(RowSize);
            int columns = Application.IsMissing(ColumnSize) ? ColumnCount : Convert.ToInt32(ColumnSize);
            return new Range(Sheet, Row1, Column1, Row1 + rows - 1, Column1 + columns - 1);
        }

        /// <summary>The indexed property Range.Resize[RowSize, ColumnSize].</summary>
        public ResizeIndexer Resize => new ResizeIndexer(this);

        /// <summary>Fits the widths of a columns view or the heights of a rows view.</summary>
        public dynamic AutoFit()
        {
            if (view == Kind.Rows)
            {
                foreach (IRow row in ExistingRows())
                {
                    try
                    {
                        Sheet.Sheet.AutoSizeRow(row.RowNum);
                    }
                    catch (Exception)
                    {
                        // Without fonts to measure with, the row keeps its height.
                    }
                }
            }
            else if (view == Kind.Columns)
            {
                int last = Math.Min(Column2, Sheet.UsedRange.Column2);
                for (int c = Column1; c <= last; c++)
                {
                    try
                    {
                        Sheet.Sheet.AutoSizeColumn(c - 1);
                    }
                    catch (Exception)
                    {
                        // Without fonts to measure with, the width comes from the longest text.
                        int longest = ExistingRows().Select(row => row.GetCell(c - 1)?.ToString().Length ?? 0).DefaultIfEmpty(0).Max();
                        Sheet.Sheet.SetColumnWidth(c - 1, Math.Min(255, longest + 2) * 256);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("AutoFit applies to rows or columns only.");
            }
            return true;
        }

        /// <summary>A sheet filter over this range, or over the current region of a single cell
        /// (the block around it bounded by blank rows and columns).</summary>
        public dynamic AutoFilter()
        {
            int r1 = Row1, c1 = Column1, r2 = Row2, c2 = Column2;
            if (r1 == r2 && c1 == c2)
            {
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    if (r1 > 1 && AnyValue(r1 - 1, r1 - 1, c1 - 1, c2 + 1)) { r1--; grown = true; }
                    if (AnyValue(r2 + 1, r2 + 1, c1 - 1, c2 + 1)) { r2++; grown = true; }
                    if (c1 > 1 && AnyValue(r1 - 1, r2 + 1, c1 - 1, c1 - 1)) { c1--; grown = true; }
                    if (AnyValue(r1 - 1, r2 + 1, c2 + 1, c2 + 1)) { c2++; grown = true; }
                }
            }
            Sheet.Sheet.SetAutoFilter(new CellRangeAddress(r1 - 1, r2 - 1, c1 - 1, c2 - 1));
            return true;
        }

        /// <summary>Marks the range as cut; the next Insert on the same sheet moves it.</summary>
        public dynamic Cut(object Destination = null)
        {
            Sheet.Application.CutRange = this;
            return true;
        }

        /// <summary>With a pending cut on this sheet, moves the cut columns before this range's first
        /// column, shifting the columns in between and overwriting nothing (Excel's "Insert Cut
        /// Cells"). Without one, inserts blank columns here. Cells shift to the right.</summary>
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            Range cut = Sheet.Application.CutRange;
            Sheet.Application.CutRange = null;
            int target = Column1;
            if (cut != null && cut.Sheet == Sheet)
            {
                int first = cut.Column1, last = cut.Column2, width = last - first + 1;
                if (target < first)
                {
                    MoveColumns(target, last, c => c >= first ? target + c - first : c + width);
                }
                else if (target > last + 1)
                {
                    MoveColumns(first, target - 1, c => c <= last ? target - width + c - first : c - width);
                }
            }
            else
            {
                int used = Sheet.UsedRange.Column2;
                if (used >= target)
                {
                    MoveColumns(target, used, c => c + ColumnCount);
                }
            }
            return true;
        }

        /// <summary>Sorts the range's rows by the key column: numbers, then text (case-insensitive),
        /// then logical values, blanks last. The sort is stable; no header row is guessed.</summary>
        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending)
        {
            int key = ((Range)Key1).Column1;
            int last = Math.Min(Row2, Sheet.Sheet.LastRowNum + 1);
            List<Dictionary<int, CellCopy>> rows = new List<Dictionary<int, CellCopy>>();
            for (int r = Row1; r <= last; r++)
            {
                rows.Add(TakeCells(Sheet.Sheet.GetRow(r - 1), Column1, Column2));
            }
            List<Dictionary<int, CellCopy>> sorted = rows.OrderBy(row => row.TryGetValue(key, out CellCopy copy) ? copy : null, CellCopy.SortOrder).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                IRow row = Sheet.Sheet.GetRow(Row1 - 1 + i) ?? Sheet.Sheet.CreateRow(Row1 - 1 + i);
                foreach (KeyValuePair<int, CellCopy> cell in sorted[i])
                {
                    cell.Value.WriteTo(row.CreateCell(cell.Key - 1));
                }
            }
            return true;
        }

        /// <summary>xlCellTypeLastCell: the cell at the sheet's last used row and column.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            if (Type != XlCellType.xlCellTypeLastCell)
            {
                throw new NotSupportedException("Only the last cell is supported.");
            }
            Range used = Sheet.UsedRange;
            return new Range(Sheet, used.Row2, used.Column2, used.Row2, used.Column2);
        }

        /// <summary>The selection only shows in Excel: nothing to do here.</summary>
        public void Select()
        {
        }

        private Range At(object rowIndex, object columnIndex)
        {
            int i = Convert.ToInt32(rowIndex);
            if (!Application.IsMissing(columnIndex))
            {
                int j = Convert.ToInt32(columnIndex);
                return new Range(Sheet, Row1 + i - 1, Column1 + j - 1, Row1 + i - 1, Column1 + j - 1);
            }
            switch (view)
            {
                case Kind.Columns:
                    return new Range(Sheet, Row1, Column1 + i - 1, Row2, Column1 + i - 1, Kind.Columns);
                case Kind.Rows:
                    return new Range(Sheet, Row1 + i - 1, Column1, Row1 + i - 1, Column2, Kind.Rows);
                default:
                    int row = Row1 + (i - 1) / ColumnCount, column = Column1 + (i - 1) % ColumnCount;
                    return new Range(Sheet, row, column, row, column);
            }
        }

        /// <summary>One cell: double, string, bool, or null when blank. Several: a 1-based object[,].</summary>
        private object GetValue()
        {
            if (RowCount == 1 && ColumnCount == 1)
            {
                return ReadCell(Row1, Column1);
            }
            Array values = Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
            for (int r = Row1; r <= Row2; r++)
            {
                for (int c = Column1; c <= Column2; c++)
                {
                    values.SetValue(ReadCell(r, c), r - Row1 + 1, c - Column1 + 1);
                }
            }
            return values;
        }

        /// <summary>A 2-D array: element (i, j) into cell (i, j), whatever its lower bounds. A
        /// scalar: into every cell.</summary>
        private void SetValue(object value)
        {
            if (value is Array array && array.Rank == 2)
            {
                int rows = Math.Min(RowCount, array.GetLength(0)), columns = Math.Min(ColumnCount, array.GetLength(1));
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        WriteCell(Row1 + i, Column1 + j, array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                    }
                }
                return;
            }
            foreach (int r in Enumerable.Range(Row1, RowCount))
            {
                for (int c = Column1; c <= Column2; c++)
                {
                    WriteCell(r, c, value);
                }
            }
        }

        /// <summary>Numbers become numeric cells, strings text cells (never parsed), bool logical
        /// cells; null, missing and "" leave the cell blank.</summary>
        private void WriteCell(int row, int column, object value)
        {
            if (Application.IsMissing(value) || value is string empty && empty.Length == 0)
            {
                Sheet.GetCell(row, column, false)?.SetCellType(CellType.Blank);
                return;
            }
            ICell cell = Sheet.GetCell(row, column, true);
            TypeCode code = Convert.GetTypeCode(value);
            if (value is string text)
            {
                cell.SetCellValue(text);
            }
            else if (value is bool logical)
            {
                cell.SetCellValue(logical);
            }
            else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value.ToString());
            }
        }

        private object ReadCell(int row, int column)
        {
            ICell cell = Sheet.GetCell(row, column, false);
            if (cell == null)
            {
                return null;
            }
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue.Length == 0 ? null : cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }

        private bool AnyValue(int row1, int row2, int column1, int column2)
        {
            for (int r = Math.Max(1, row1); r <= row2; r++)
            {
                for (int c = Math.Max(1, column1); c <= column2; c++)
                {
                    if (ReadCell(r, c) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The sheet's existing rows between Row1 and Row2.</summary>
        private List<IRow> ExistingRows()
        {
            List<IRow> rows = new List<IRow>();
            System.Collections.IEnumerator e = Sheet.Sheet.GetRowEnumerator();
            while (e.MoveNext())
            {
                IRow row = (IRow)e.Current;
                if (row.RowNum + 1 >= Row1 && row.RowNum + 1 <= Row2)
                {
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal void SetBold(bool bold)
        {
            Restyle(k => (bold, k.Wrap, k.Align, k.Format));
        }

        /// <summary>Gives each cell the shared style that differs from its own by the change. On a
        /// range of whole columns or rows, only the cells that exist are restyled.</summary>
        private void Restyle(Func<(bool Bold, bool Wrap, HorizontalAlignment Align, short Format), (bool, bool, HorizontalAlignment, short)> change)
        {
            bool allRows = Row1 == 1 && Row2 == Worksheet.MaxRows, allColumns = Column1 == 1 && Column2 == Worksheet.MaxColumns;
            IEnumerable<int> rows = allRows ? ExistingRows().Select(row => row.RowNum + 1) : Enumerable.Range(Row1, RowCount);
            foreach (int r in rows)
            {
                IEnumerable<ICell> cells = allColumns
                    ? Sheet.Sheet.GetRow(r - 1).Cells.ToList()
                    : Enumerable.Range(Column1, ColumnCount).Select(c => Sheet.GetCell(r, c, true)).ToList();
                foreach (ICell cell in cells)
                {
                    cell.CellStyle = Sheet.Book.Style(change(Sheet.Book.StyleKey(cell.CellStyle)));
                }
            }
        }

        /// <summary>Moves the cells of columns first…last of this range's rows to map(column),
        /// with their values and styles, and the column widths with them on whole columns.</summary>
        private void MoveColumns(int first, int last, Func<int, int> map)
        {
            foreach (IRow row in ExistingRows())
            {
                foreach (KeyValuePair<int, CellCopy> cell in TakeCells(row, first, last))
                {
                    cell.Value.WriteTo(row.CreateCell(map(cell.Key) - 1));
                }
            }
            if (Row1 == 1 && Row2 == Worksheet.MaxRows)
            {
                List<(int, double)> widths = Enumerable.Range(first, last - first + 1).Select(c => (map(c), Sheet.Sheet.GetColumnWidth(c - 1))).ToList();
                foreach ((int column, double width) in widths)
                {
                    Sheet.Sheet.SetColumnWidth(column - 1, width);
                }
            }
        }

        /// <summary>Copies and removes the row's cells in columns first…last, keyed by column.</summary>
        private static Dictionary<int, CellCopy> TakeCells(IRow row, int first, int last)
        {
            Dictionary<int, CellCopy> taken = new Dictionary<int, CellCopy>();
            if (row == null)
            {
                return taken;
            }
            foreach (ICell cell in row.Cells.Where(c => c.ColumnIndex + 1 >= first && c.ColumnIndex + 1 <= last).ToList())
            {
                taken[cell.ColumnIndex + 1] = new CellCopy(cell);
                row.RemoveCell(cell);
            }
            return taken;
        }

        /// <summary>The indexed property Range.Resize[RowSize, ColumnSize].</summary>
        public class ResizeIndexer
        {
            private readonly Range range;

            internal ResizeIndexer(Range range)
            {
                this.range = range;
            }

            public Range this[object RowSize, object ColumnSize = null] => range.get_Resize(RowSize, ColumnSize);
        }

        /// <summary>A cell's value and style, to write back at another place.</summary>
        private sealed class CellCopy
        {
            public static readonly IComparer<CellCopy> SortOrder = Comparer<CellCopy>.Create(Compare);
            private readonly CellType type;
            private readonly object value;
            private readonly ICellStyle style;

            public CellCopy(ICell cell)
            {
                type = cell.CellType;
                style = cell.CellStyle;
                switch (type)
                {
                    case CellType.Numeric: value = cell.NumericCellValue; break;
                    case CellType.String: value = cell.StringCellValue; break;
                    case CellType.Boolean: value = cell.BooleanCellValue; break;
                    case CellType.Formula: value = cell.CellFormula; break;
                    case CellType.Error: value = cell.ErrorCellValue; break;
                }
            }

            public void WriteTo(ICell cell)
            {
                cell.CellStyle = style;
                switch (type)
                {
                    case CellType.Numeric: cell.SetCellValue((double)value); break;
                    case CellType.String: cell.SetCellValue((string)value); break;
                    case CellType.Boolean: cell.SetCellValue((bool)value); break;
                    case CellType.Formula: cell.SetCellFormula((string)value); break;
                    case CellType.Error: cell.SetCellErrorValue((byte)value); break;
                }
            }

            private int Rank => type == CellType.Numeric ? 0 : type == CellType.String && ((string)value).Length > 0 ? 1 : type == CellType.Boolean ? 2 : 3;

            private static int Compare(CellCopy a, CellCopy b)
            {
                int rankA = a?.Rank ?? 3, rankB = b?.Rank ?? 3;
                if (rankA != rankB || rankA == 3)
                {
                    return rankA.CompareTo(rankB);
                }
                switch (rankA)
                {
                    case 0: return ((double)a.value).CompareTo((double)b.value);
                    case 1: return StringComparer.InvariantCultureIgnoreCase.Compare((string)a.value, (string)b.value);
                    default: return ((bool)a.value).CompareTo((bool)b.value);
                }
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public dynamic Bold
        {
            set => range.SetBold(Convert.ToBoolean(value));
        }
    }
}
