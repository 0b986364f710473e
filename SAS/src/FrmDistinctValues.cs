/*
 * Shows the values of one column in a read-only, single-column grid and turns user actions on it
 * into events. The constructor stores the column name and fills the rows; the name then goes into
 * every FilterValues and GoToNextValue event, so a subscriber knows which column the values came
 * from. Right-clicking a cell opens a menu that copies the selection or sends the selected values
 * as a filter. Double-clicking a cell sends that one value. Each selection change refreshes the
 * count label.
 */
using System;
using System.Windows.Forms;
using ADODB;

namespace SAS
{
    public partial class FrmDistinctValues : Form
    {
        string colname;
        /// <summary>
        /// Each value becomes one row in the order given, and duplicates stay as separate rows; a
        /// null array makes the foreach throw.
        /// </summary>
        public FrmDistinctValues(string colname, object[] distinctvalues)
        {
            InitializeComponent();
            // Copies leave out the "Values" header, so the clipboard holds only the selected cell
            // text.
            dgvvalues.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.Text = colname + " " + this.Text;
            this.colname = colname;

            foreach (object o in distinctvalues)
            {
                dgvvalues.Rows.Add(new object[] { o });
            }

        }



        private void ctxCopyValues_Click(object sender, EventArgs e)
        {
            try
            {
                // Passing true keeps the data on the clipboard after this application exits.
                Clipboard.SetDataObject(dgvvalues.GetClipboardContent(), true);
            }
            catch (Exception ex)
            {
                Message.InfoMessage("An error occured during copy to clipboard:\n" + ex.Message);
            }
        }

        private void dgvvalues_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only the right button opens the menu, and it opens at the grid that raised the
            // click.
            if (e.Button == MouseButtons.Right)
            {
                cellcontextmenu.Show(sender);
            }
        }

        private void dgvvalues_SelectionChanged(object sender, EventArgs e)
        {
            UpdateCount();
        }

        private void ctxFilterBySelection_Click(object sender, EventArgs e)
        {
            if (dgvvalues.SelectedCells.Count.Equals(0))
            {
                Message.InfoMessage("Please select at least one cell");
                return;
            }

            // The grid has one column, so each selected cell is one value; selecting rows 2 and 5
            // gives a two-element array. Its order follows the SelectedCells collection, not the
            // row order.
            object[] selectedcells = new object[dgvvalues.SelectedCells.Count];

            for (int i = 0; i < dgvvalues.SelectedCells.Count; i++)
            {
                DataGridViewCell cell = dgvvalues.SelectedCells[i];
                selectedcells[i] = cell.Value;
            }

            FireFilterValuesEvent(colname, selectedcells);
        }

        private void dgvvalues_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header clicks report index -1, which would make the indexer below throw.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            object value = dgvvalues[e.ColumnIndex, e.RowIndex].Value;
            FireGoToNextValueEvent(colname, value);
        }

        private void UpdateCount()
        {
            int selectedcount = dgvvalues.SelectedCells.Count;
            // AllowUserToAddRows is off, so no placeholder row is counted: 10 rows with 3 selected
            // shows "10 observations, 3 selected".
            int totalcount = dgvvalues.Rows.Count;
            lblcount.Text = totalcount.ToString() + " observations, " + selectedcount.ToString() + " selected";
        }

        #region Events

        public event FilterValuesHandler FilterValues;

        protected void FireFilterValuesEvent(string variablename, object[] values)
        {
            // The event is null while nothing is subscribed, so this guard stops a
            // NullReferenceException; handlers run synchronously before the click handler returns.
            if (FilterValues != null)
            {
                FilterValuesEventArgs e1 = new FilterValuesEventArgs(variablename, values);
                FilterValues(this, e1);

            }
        }
        public delegate void FilterValuesHandler(object sender, FilterValuesEventArgs data);

        public class FilterValuesEventArgs : EventArgs
        {
            public string VariableName { get; set; }

            public object[] Values { get; set; }

            public FilterValuesEventArgs(string variablename, object[] values)
            {
                VariableName = variablename;
                Values = values;
            }
        }

        public event GoToNextValueHandler GoToNextValue;

        protected void FireGoToNextValueEvent(string variablename, object value)
        {
            if (GoToNextValue != null)
            {
                GoToNextValueEventArgs e1 = new GoToNextValueEventArgs(variablename, value);
                GoToNextValue(this, e1);

            }
        }
        public delegate void GoToNextValueHandler(object sender, GoToNextValueEventArgs data);

        public class GoToNextValueEventArgs : EventArgs
        {
            public string VariableName { get; set; }

            public object Value { get; set; }

            public GoToNextValueEventArgs(string variablename, object value)
            {
                VariableName = variablename;
                Value = value;
            }
        }

        #endregion
    }
}
