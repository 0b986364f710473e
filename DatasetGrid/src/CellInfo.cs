using System;
using System.Collections.Generic;
using CommonWPF.Extensions;

namespace DatasetGrid
{
    /// <summary>
    /// A cell's place in a grid: its column index in the dataset's variables and its row in the
    /// sorted, filtered view. Two infos are equal when both indexes are.
    /// </summary>
    public class CellInfo
    {
        public int ColIndex { get; set; }

        public int RowIndex { get; set; }

        public CellInfo(int ColIndex, int RowIndex)
        {
            this.ColIndex = ColIndex;
            this.RowIndex = RowIndex;
        }

        /// <summary>
        /// A new info for a realised cell of the grid; the column is looked up from the cell when
        /// not given. Null when the cell is not in that grid or not realised.
        /// </summary>
        public static CellInfo GetCellInfo(Cell cell, Column column, DataGrid grid)
        {
            if (cell == null || grid == null || grid.Dataset == null)
                return null;

            column = column ?? cell.FindParent<Column>();
            if (column == null || column.Owner != grid)
                return null;

            int colIndex = grid.Dataset.Variables.IndexOf(column.Variable);
            int rowIndex = cell.GetIndex(column);
            if (colIndex == -1 || rowIndex == -1)
                return null;

            return new CellInfo(colIndex, rowIndex);
        }

        /// <summary>
        /// Every cell of the rectangle spanned by the two corners, both included, in any corner
        /// order: row by row from From's row towards To's, each row from From's column towards
        /// To's, so From comes first and To last.
        /// </summary>
        public static IEnumerable<CellInfo> GetRange(CellInfo From, CellInfo To)
        {
            int rowStep = To.RowIndex >= From.RowIndex ? 1 : -1;
            int colStep = To.ColIndex >= From.ColIndex ? 1 : -1;

            for (int row = From.RowIndex; row != To.RowIndex + rowStep; row += rowStep)
                for (int col = From.ColIndex; col != To.ColIndex + colStep; col += colStep)
                    yield return new CellInfo(col, row);
        }

        public override bool Equals(object obj)
        {
            CellInfo other = obj as CellInfo;
            return other != null && other.ColIndex == ColIndex && other.RowIndex == RowIndex;
        }

        public override int GetHashCode()
        {
            return ColIndex * 397 ^ RowIndex;
        }
    }
}
