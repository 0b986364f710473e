/*
 * Provides in-place text editing of DataGrid cells. A double-click swaps the clicked cell's text
 * child for an EditingCellTextBox. Return, a mouse press on another cell or loss of keyboard focus
 * writes the text back, while Escape discards it. Every change goes through the EditingCell
 * setter, which first submits any open edit and then starts the new one, so only one cell is
 * edited at a time. Cell handlers are attached in StartEditing and removed in StopEditing, and
 * Dispose removes the grid handlers.
 */
using DataModel.Data.DataFiles.Variables;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Utilities;
using CommonWPF;

namespace DatasetGrid {
    public class CellEditor : IDisposable {
        /// <summary>
        /// The setter moves the right-click handler from the old text box to the new one, so
        /// assigning null in StopEditing also unhooks it.
        /// </summary>
        protected EditingCellTextBox EditingCellTextBox {
            get { return _editingCellTextBox; }
            private set {
                if (_editingCellTextBox != null) { _editingCellTextBox.PreviewMouseRightButtonDown -= EditingCellTextBox_MouseRightButtonDown; }
                _editingCellTextBox = value;
                if (_editingCellTextBox != null) { _editingCellTextBox.PreviewMouseRightButtonDown += EditingCellTextBox_MouseRightButtonDown; }
            }
        }
        private EditingCellTextBox _editingCellTextBox;
        private CellInfo _editingCell;
        public CellInfo EditingCell {
            get { return _editingCell; }
            set {
                // The text-box check prevents a second submit. After Return or Escape, StopEditing
                // has already cleared the text box while _editingCell still holds that cell, so a
                // later change of EditingCell does nothing more to it.
                if (_editingCell != null && EditingCellTextBox != null) {
                    var cell = Grid.GetCell(_editingCell);
                    if (cell != null) { SubmitEdit(cell, EditingCellTextBox.Text); }
                }
                _editingCell = value;
                if (_editingCell != null) {
                    var cell = Grid.GetCell(_editingCell);
                    if (cell != null) { StartEditing(cell); }
                }
            }
        }
        public DataGrid Grid { get; private set; }
        /// <summary>
        /// Set by a right-click on the text box, so that the next focus change inside the cell is
        /// ignored once instead of ending the edit.
        /// </summary>
        private bool _rightClickedCellBox;

        public CellEditor(DataGrid Grid) {
            this.Grid = Grid;
            Grid.PreviewMouseDoubleClick += Grid_MouseDoubleClick;
            Grid.MouseDown += Grid_MouseDown;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            if (EditingCell == null) { return; }
            var cell = Cell.AtMousePointer();
            // A press on the cell being edited keeps the edit open, and a press anywhere else
            // commits it.
            if (cell != null && cell.CellInfo.Equals(EditingCell)) { return; }
            EditingCell = null;
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var cell = Cell.AtMousePointer();
            if (cell == null) { return; }
            EditingCell = cell.CellInfo;
            // Marks the double-click handled so that handlers further along the route skip it.
            e.Handled = true;
        }

        private void Cell_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (_rightClickedCellBox) {
                _rightClickedCellBox = false;
                return;
            }
            EditingCell = null;
        }

        private void EditingCellTextBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            _rightClickedCellBox = true;
        }

        private void Cell_PreviewKeyDown(object sender, KeyEventArgs e) {
            ProcessKeyPress((Cell)sender, e);
        }

        protected void StartEditing(Cell Cell) {
            // The text box copies the grid's read-only flag and starts with the cell's displayed
            // text. That text is fully selected below, so typing replaces it.
            EditingCellTextBox = new EditingCellTextBox() {
                VerticalContentAlignment = VerticalAlignment.Center,
                IsReadOnly = Grid.IsReadOnly,
                Text = Cell.TextChild.Text
            };
            Cell.Padding = new Thickness(0);
            // Assumes the cell's child is a Grid whose first child is the text and optional second
            // child is the comments triangle Path.
            var cellGrid = (Grid)Cell.Child;
            var commentsTriangle = (Path)null;
            // Keep the comments triangle on top by re-adding it after the content is swapped.
            if (cellGrid.Children.Count == 2) { commentsTriangle = (Path)cellGrid.Children[1]; }
            cellGrid.Children.Clear();
            cellGrid.Children.Add(EditingCellTextBox);
            if (commentsTriangle != null) { cellGrid.Children.Add(commentsTriangle); }
            Cell.Child = cellGrid;
            EditingCellTextBox.Focus();
            EditingCellTextBox.SelectAll();

            // Key and focus handlers stay attached only while the cell is edited.
            Cell.PreviewKeyDown += Cell_PreviewKeyDown;
            Cell.IsKeyboardFocusWithinChanged += Cell_IsKeyboardFocusWithinChanged;
        }
        protected void StopEditing(Cell Cell) {
            EditingCellTextBox = null;
            Cell.Padding = new Thickness(0);
            var cellGrid = (Grid)Cell.Child;
            var commentsTriangle = (Path)null;
            if (cellGrid.Children.Count == 2) { commentsTriangle = (Path)cellGrid.Children[1]; }
            cellGrid.Children.Clear();
            // Puts back the cell's own text element, which SubmitEdit may already have updated.
            cellGrid.Children.Add(Cell.TextChild);
            if (commentsTriangle != null) { cellGrid.Children.Add(commentsTriangle); }
            Cell.Child = cellGrid;

            Cell.PreviewKeyDown -= Cell_PreviewKeyDown;
            Cell.IsKeyboardFocusWithinChanged -= Cell_IsKeyboardFocusWithinChanged;
        }
        /// <summary>
        /// Keys other than Return and Escape are left unhandled and reach the text box. Subclasses
        /// can override this method to handle more keys.
        /// </summary>
        protected virtual void ProcessKeyPress(Cell Cell, KeyEventArgs Args) {
            switch (Args.Key) {
                case Key.Return:
                    Args.Handled = true;
                    SubmitEdit(Cell, EditingCellTextBox.Text);
                    break;
                case Key.Escape:
                    Args.Handled = true;
                    CancelEdit(Cell);
                    break;
            }
        }

        protected virtual void SubmitEdit(Cell Cell, string Text) {
            // Writes the text into the displayed element before StopEditing swaps that element
            // back in.
            Cell.TextChild.Text = Text;
            StopEditing(Cell);
        }
        protected virtual void CancelEdit(Cell Cell) {
            StopEditing(Cell);
        }

        /// <summary>
        /// Removes only the grid handlers that the constructor added.
        /// </summary>
        public void Dispose() {
            Grid.PreviewMouseDoubleClick -= Grid_MouseDoubleClick;
            Grid.MouseDown -= Grid_MouseDown;
        }
    }
}
