/*
 * Turns mouse input on a DataGrid into changes of its SelectedCells collection. A left click sets
 * an anchor cell, and moving with the left button held selects the range from that anchor to the
 * cell under the pointer. Shift-click extends from the existing selection, and Left Ctrl keeps
 * earlier cells. Row mode, entered by StartRowSelection and left by StopRowSelection, makes moves
 * select whole rows between the row anchor and the pointer's row, including moves over the row
 * header column. Each bulk change suppresses notifications and then fires a single Reset.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities.Collections;

namespace DatasetGrid
{
    public sealed class CellSelector : IDisposable
    {
        /// <summary>
        /// Fixed corner of the cell range being dragged. Null means no drag is active, and
        /// DragCellSelection then does nothing.
        /// </summary>
        private CellInfo _cellAnchor = null;
        /// <summary>
        /// Opposite corner, set only by a Shift-click and cleared on every mouse down.
        /// </summary>
        private CellInfo _cellTo = null;

        /// <summary>
        /// Row where row selection began. It is -1 after the left button is released, and the next
        /// row-mode move then ends row mode.
        /// </summary>
        private int _rowAnchor = 0;
        /// <summary>
        /// Row reached by the last handled move, so DragRowsSelection changes only the rows whose
        /// membership differs.
        /// </summary>
        private int _prevRow = 0;
        private bool _isSelectingRows = false;

        public DataGrid DataGrid { get; private set; }

        /// <summary>
        /// Subscribes to grid mouse events; Dispose removes these handlers.
        /// </summary>
        public CellSelector(DataGrid DataGrid)
        {
            this.DataGrid = DataGrid;

            DataGrid.MouseLeftButtonDown += DataGrid_MouseDown;
            DataGrid.MouseMove += MouseMove;
        }

        private void DataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Cell ClickedCell = Cell.AtMousePointer();
            _cellTo = null;

            if (ClickedCell == null)
                return;

            _cellAnchor = CellInfo.GetCellInfo(ClickedCell, null, DataGrid);
            // Suppressing notifications lets the Clear and Adds below raise one Reset at the end
            // instead of one event per cell.
            DataGrid.SelectedCells.SuppressNotifications = true;

            // Shift with an existing selection selects a range from a corner of the current
            // selection to the clicked cell, instead of a single cell.
            if ((Keyboard.IsKeyDown(Key.LeftShift) ||
                      Keyboard.IsKeyDown(Key.RightShift)) && DataGrid.SelectedCells.Count > 0)
            {
                // Starts from the first selected cell; the branches below move the anchor to a
                // corner chosen by where the click lies relative to it.
                _cellAnchor = DataGrid.SelectedCells[0];

                Cell clickedCell = Cell.AtMousePointer();

                _cellTo = CellInfo.GetCellInfo(clickedCell, null, DataGrid);

                if (_cellTo.RowIndex > _cellAnchor.RowIndex && _cellTo.ColIndex > _cellAnchor.ColIndex)
                {
                    _cellAnchor = DataGrid.SelectedCells[0];
                }

                // Click above in the same column: the anchor row becomes the largest selected row.
                // For example, if cells in column 2, rows 3 to 6 are selected, SelectedCells[0] is
                // row 3, and the click is at row 1, column 2, the anchor becomes row 6, column 2.
                if (_cellTo.RowIndex < _cellAnchor.RowIndex && _cellTo.ColIndex == _cellAnchor.ColIndex)
                {
                    int row = _cellAnchor.RowIndex;
                    int col = _cellAnchor.ColIndex;

                    foreach (CellInfo cell in DataGrid.SelectedCells)
                    {
                        if (cell.RowIndex > row)
                        {
                            row = cell.RowIndex;
                        }

                        if (cell.ColIndex == col)
                        {
                            col = cell.ColIndex;
                        }
                    }

                    _cellAnchor.ColIndex = col;
                    _cellAnchor.RowIndex = row;
                }
                else if (_cellTo.RowIndex < _cellAnchor.RowIndex && _cellTo.ColIndex > _cellAnchor.ColIndex)
                {
                    int row = _cellAnchor.RowIndex;
                    int col = _cellAnchor.ColIndex;

                    foreach (CellInfo cell in DataGrid.SelectedCells)
                    {
                        if (cell.RowIndex > row)
                        {
                            row = cell.RowIndex;
                        }

                        if (cell.ColIndex < col)
                        {
                            col = cell.ColIndex;
                        }
                    }

                    _cellAnchor.ColIndex = col;
                    _cellAnchor.RowIndex = row;
                }
                else if (_cellTo.RowIndex > _cellAnchor.RowIndex && _cellTo.ColIndex < _cellAnchor.ColIndex)
                {
                    int row = _cellAnchor.RowIndex;
                    int col = _cellAnchor.ColIndex;

                    foreach (CellInfo cell in DataGrid.SelectedCells)
                    {
                        if (cell.RowIndex < row)
                        {
                            row = cell.RowIndex;
                        }

                        if (cell.ColIndex > col)
                        {
                            col = cell.ColIndex;
                        }
                    }

                    _cellAnchor.ColIndex = col;
                    _cellAnchor.RowIndex = row;
                }
                else if (_cellTo.RowIndex < _cellAnchor.RowIndex && _cellTo.ColIndex < _cellAnchor.ColIndex)
                {
                    _cellAnchor = DataGrid.SelectedCells[DataGrid.SelectedCells.Count - 1];
                }
            }

            // Holding Left Ctrl keeps the current selection and adds to it.
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                DataGrid.SelectedCells.Clear();
            }

            // A plain click selects one cell; a Shift-click adds the whole range.
            if (_cellTo == null)
            {
                DataGrid.SelectedCells.Add(_cellAnchor);
            }
            else
            {
                DataGrid.SelectedCells.AddRange(CellInfo.GetRange(_cellAnchor, _cellTo));
            }

            DataGrid.SelectedCells.SuppressNotifications = false;
            DataGrid.SelectedCells.FireChangeNotification(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            // Gives the grid keyboard focus after the click.
            DataGrid.Focus();
        }

        /// <summary>
        /// Also receives row header moves through RowHeadersColumn_MouseMove. When the button is
        /// up, both anchors are cleared, so cell drags stop and row mode ends on this move.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                _cellAnchor = null;
                _rowAnchor = -1;
            }

            if (_isSelectingRows)
            {
                DragRowsSelection();
            }
            else
            {
                DragCellSelection();
            }
        }

        /// <summary>
        /// Rebuilds the selection on each move from the anchor to the cell under the pointer,
        /// rather than updating it step by step.
        /// </summary>
        private void DragCellSelection()
        {
            if (_cellAnchor == null)
                return;

            CellInfo to = CellInfoAtMouse();

            if (to == null)
                return;

            DataGrid.SelectedCells.SuppressNotifications = true;

            if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                DataGrid.SelectedCells.Clear();
            }

            DataGrid.SelectedCells.AddRange(CellInfo.GetRange(_cellAnchor, to));

            DataGrid.SelectedCells.SuppressNotifications = false;
            DataGrid.SelectedCells.FireChangeNotification(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Compares the old span (anchor to _prevRow) with the new span (anchor to the pointer
        /// row). It deselects rows that left the span and selects rows at the growing ends. For
        /// example, with anchor 5, previous row 8 and pointer row 6, rows 7 and 8 are deselected
        /// and row 5 is selected again.
        /// </summary>
        private void DragRowsSelection()
        {
            if (_rowAnchor == -1)
            {
                StopRowSelection();
                return;
            }

            int index = RowIndexAtMouse();

            if (index == -1 || index == _prevRow)
                return;

            int rowStart1, rowEnd1;
            if (_rowAnchor < _prevRow)
            {
                rowStart1 = _rowAnchor;
                rowEnd1 = _prevRow;
            }
            else
            {
                rowStart1 = _prevRow;
                rowEnd1 = _rowAnchor;
            }

            int rowStart2, rowEnd2;
            if (_rowAnchor < index)
            {
                rowStart2 = _rowAnchor;
                rowEnd2 = index;
            }
            else
            {
                rowStart2 = index;
                rowEnd2 = _rowAnchor;
            }

            DataGrid.SelectedCells.SuppressNotifications = true;

            for (int i = rowStart1; i < rowStart2; i++)
            {
                DeselectRow(i);
            }

            for (int i = rowEnd2 + 1; i <= rowEnd1; i++)
            {
                DeselectRow(i);
            }

            for (int i = rowStart2; i <= rowStart1; i++)
            {
                SelectRow(i);
            }

            for (int i = rowEnd1; i <= rowEnd2; i++)
            {
                SelectRow(i);
            }

            DataGrid.SelectedCells.SuppressNotifications = false;
            DataGrid.SelectedCells.FireChangeNotification(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            // Later moves are compared against this row.
            _prevRow = index;
        }

        /// <summary>
        /// The guard makes repeated calls harmless. If the pointer is over no row, the mode is
        /// still set without the header handler, and the next move calls StopRowSelection because
        /// the anchor is -1.
        /// </summary>
        public void StartRowSelection()
        {
            if (_isSelectingRows)
                return;

            _isSelectingRows = true;

            _rowAnchor = RowIndexAtMouse();
            _prevRow = _rowAnchor;

            if (_rowAnchor == -1)
                return;

            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                DataGrid.SelectedCells.Clear();
            }

            SelectRow(_rowAnchor);

            // Lets drags over the row headers extend the row selection; StopRowSelection detaches
            // this handler.
            DataGrid.RowHeadersColumn.MouseMove += RowHeadersColumn_MouseMove;
        }

        public void StopRowSelection()
        {
            if (!_isSelectingRows)
                return;

            _isSelectingRows = false;
            _prevRow = -1;

            DataGrid.RowHeadersColumn.MouseMove -= RowHeadersColumn_MouseMove;
        }

        /// <summary>
        /// Adds every cell of the row, one per variable in the dataset. It leaves notification
        /// handling to the caller.
        /// </summary>
        public void SelectRow(int Index)
        {
            CellInfo from = new CellInfo(0, Index);
            CellInfo to = new CellInfo(DataGrid.Dataset.Variables.Count - 1, Index);

            DataGrid.SelectedCells.AddRange(CellInfo.GetRange(from, to));
        }

        /// <summary>
        /// Removes each cell of the row one by one.
        /// </summary>
        public void DeselectRow(int Index)
        {
            CellInfo from = new CellInfo(0, Index);
            CellInfo to = new CellInfo(DataGrid.Dataset.Variables.Count - 1, Index);

            foreach (CellInfo cell in CellInfo.GetRange(from, to))
            {
                DataGrid.SelectedCells.Remove(cell);
            }
        }

        /// <summary>
        /// Selects the whole grid; the row count comes from the first variable's Values, so at
        /// least one variable must exist.
        /// </summary>
        public void SelectAll()
        {
            DataGrid.SelectedCells.SuppressNotifications = true;
            DataGrid.SelectedCells.Clear();

            CellInfo from = new CellInfo(0, 0);
            CellInfo to = new CellInfo(DataGrid.Dataset.Variables.Count - 1, DataGrid.Dataset.Variables[0].Values.Count - 1);

            foreach (CellInfo cell in CellInfo.GetRange(from, to))
            {
                DataGrid.SelectedCells.Add(cell);
            }
            DataGrid.SelectedCells.SuppressNotifications = false;
            DataGrid.SelectedCells.FireChangeNotification(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void RowHeadersColumn_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMove(sender, e);
        }

        /// <summary>
        /// Returns null when the pointer is over no cell or when the cell cannot be converted to a
        /// CellInfo.
        /// </summary>
        public CellInfo CellInfoAtMouse()
        {
            Cell cell = Cell.AtMousePointer();

            if (cell == null)
                return null;

            CellInfo info = CellInfo.GetCellInfo(cell, null, DataGrid);

            if (info == null)
                return null;

            return info;
        }

        /// <summary>
        /// Prefers the row header button under the pointer and falls back to the row of the cell
        /// under the pointer. Returns -1 when there is neither.
        /// </summary>
        public int RowIndexAtMouse()
        {
            RowHeaderButton element = RowHeaderButton.AtMouse();

            int row = -1;
            if (element == null)
            {
                CellInfo info = CellInfoAtMouse();
                if (info != null)
                {
                    row = info.RowIndex;
                }
            }
            else
            {
                row = element.GetIndex(DataGrid.RowHeadersColumn);
            }

            return row;
        }

        /// <summary>
        /// Detaches the two grid handlers added by the constructor and drops the grid and anchor
        /// references.
        /// </summary>
        public void Dispose()
        {
            DataGrid.MouseLeftButtonDown -= DataGrid_MouseDown;
            DataGrid.MouseMove -= MouseMove;
            DataGrid = null;

            _cellAnchor = null;
        }
    }
}
