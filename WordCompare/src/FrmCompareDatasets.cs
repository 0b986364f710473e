/*
 * Lets the user pick two folders, lists the .sas7bdat and .xpt files in each, and compares the
 * paired files in a background worker. Choosing a folder calls RefreshGridView, which fills that
 * folder's grid and then asks Functions.colorRows to check both grids together; its answer shows
 * or hides the remove button. OK runs ListsAreIdentical, which requires equal counts and sorts
 * both grids so that row i of one lines up with row i of the other. GoCompare then builds the
 * pairs by row index, disables the form and starts the worker. The completion handler enables the
 * form again and reports errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static WordCompare.CompareDocs;
using Components;

namespace WordCompare
{
    public partial class FrmCompareDatasets : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        public FrmCompareDatasets()
        {
            InitializeComponent();
            // The remove button stays hidden until colorRows reports a difference between the two
            // lists.
            btnRemoveFiles.Visible = false;
        }
        public FrmCompareDatasets(string defaultfolder)
        {
            InitializeComponent();
            folderBrowser.SelectedPath = defaultfolder;
            btnRemoveFiles.Visible = false;
        }
        private void btnOk_Click(object sender, EventArgs e)
        {
            // AllowUserToAddRows is false, so Rows.Count counts only listed files, and a folder
            // with no matching files gives 0.
            if (dgvFiles1.Rows.Count == 0 || dgvFiles2.Rows.Count == 0)
            {
                CsConf.ShowMsg("Please select files to compare.");
                return;
            }
            //If both dataGridViews are not identical, ListsAreIdentical makes user decide if its compare is necessary.
            if (ListsAreIdentical(dgvFiles1, dgvFiles2)) GoCompare();      
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void btnspecFolder1_Click(object sender, EventArgs e)
        {
            Components.FolderBrowserDialogPathEntry fbd = new Components.FolderBrowserDialogPathEntry();
            fbd.ShowNewFolderButton = false;
            fbd.Description = "Select a data library";
            // Reopens the dialog at the folder already chosen for this side.
            if (txtInFolder1.Text.Length > 0)
            {
                fbd.SelectedPath = txtInFolder1.Text;
            }
            if (fbd.ShowDialog() != DialogResult.Cancel)
            {
                txtInFolder1.Text = fbd.SelectedPath;
                RefreshGridView(dgvFiles1, fbd.SelectedPath, true);
            }
        }
        private void btnspecFolder2_Click(object sender, EventArgs e)
        {
            Components.FolderBrowserDialogPathEntry fbd = new Components.FolderBrowserDialogPathEntry();
            fbd.ShowNewFolderButton = false;
            fbd.Description = "Select a data library";
            if (txtInFolder2.Text.Length > 0)
            {
                fbd.SelectedPath = txtInFolder2.Text;
            }
            // If folder 1 exists, it overrides folder 2's own earlier path, so this dialog always
            // starts at folder 1 when folder 1 is valid.
            if (txtInFolder1.Text.Length > 0 && Directory.Exists(txtInFolder1.Text))
            {
                fbd.SelectedPath = txtInFolder1.Text;
            }

            // Any result other than Cancel is accepted as a choice.
            if (fbd.ShowDialog() != DialogResult.Cancel)
            {
                txtInFolder2.Text = fbd.SelectedPath;
                RefreshGridView(dgvFiles2, fbd.SelectedPath, true);
            }
        }

        private void RefreshGridView(ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgv, string folder, bool showMsg)
        {
            // The grid is cleared first, so a folder that does not exist leaves it empty rather
            // than stale.
            dgv.Rows.Clear();
            DirectoryInfo di = new DirectoryInfo(folder);
            if (!di.Exists)
            {
                if (showMsg) CsConf.ShowMsg("Please select an existing folder to list files");
                return;
            }
            DirectoryInfo docsDir = new DirectoryInfo(folder);
            var extensions = new List<string>();
            extensions.Add(".sas7bdat");
            extensions.Add(".xpt");
            // Only the top folder is searched, and the extension is lowercased before matching, so
            // "DM.XPT" is listed the same as "dm.xpt".
            foreach (FileInfo fi in docsDir.GetFiles("*.*", SearchOption.TopDirectoryOnly)
                                  .Where(f => extensions.Contains(f.Extension.ToLower())).ToArray())
            {
                // Names starting with "~" are skipped.
                if (!fi.Name.StartsWith("~")) dgv.Rows.Add(fi.Name);
            }
            Functions f = new Functions();
            // colorRows looks at both grids after each refresh, so loading one side also updates
            // the result for the other.
            if (f.colorRows(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2)) btnRemoveFiles.Visible = true;
            else btnRemoveFiles.Visible = false;
        }
        /// <summary>
        /// These two methods show/hide btnRemoveFiles and removes missing lines.
        /// </summary>
        private void dgvFiles_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // RowsRemoved also fires during Rows.Clear in RefreshGridView and during
            // removeMismatch, so the button state follows every removal.
            Functions f = new Functions();
            if (f.colorRows(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2)) btnRemoveFiles.Visible = true;
            else btnRemoveFiles.Visible = false;
        }
        private void btnRemoveFiles_Click(object sender, EventArgs e)
        {
            Functions f = new Functions();
            f.removeMismatch(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2);
        }
        internal static bool ListsAreIdentical(DataGridView dgvFiles1, DataGridView dgvFiles2)
        {
            // When the counts differ, the missing names are reported and false is returned without
            // asking, so a comparison never runs on lists of unequal length.
            if (dgvFiles1.Rows.Count != dgvFiles2.Rows.Count)
            {
                CheckMissingFiles(dgvFiles1, dgvFiles2);
                return false;
            }

            // Both grids are sorted in place and stay sorted, and GoCompare depends on this order
            // to pair the files by row.
            dgvFiles1.Sort(dgvFiles1.Columns[0], ListSortDirection.Ascending);
            dgvFiles2.Sort(dgvFiles2.Columns[0], ListSortDirection.Ascending);

            for (int i = 0; i < dgvFiles1.Rows.Count; i++)
            {
                string f1 = dgvFiles1[0, i].Value.ToString();
                string f2 = dgvFiles2[0, i].Value.ToString();
                // Names are compared ignoring case. For each row that differs, the user is asked:
                // Yes moves on to the next row, and any other answer stops the comparison. For
                // example, "ae.xpt" beside "AE.XPT" passes silently, while "ae.xpt" beside
                // "dm.xpt" prompts.
                if (!f1.Equals(f2, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (CsConf.ShowMsgYesNo("Files names at row number " + (i + 1) + " are different: '" + f1 + "' and '" + f2 + "'. Compare files anyway?") != DialogResult.Yes)
                        return false;
                }
            }
            return true;
        }
        private static void CheckMissingFiles(DataGridView dgvFiles1, DataGridView dgvFiles2)
        {
            List<string> dgvlist1 = new List<string>();
            List<string> dgvlist2 = new List<string>();

            foreach (DataGridViewRow row in dgvFiles1.Rows) dgvlist1.Add(row.Cells[0].Value.ToString());
            foreach (DataGridViewRow row in dgvFiles2.Rows) dgvlist2.Add(row.Cells[0].Value.ToString());

            // Except compares case-sensitively and returns distinct names. With list1 {a, b, c}
            // and list2 {a, b}, missing1 is {c}.
            var missing1 = dgvlist1.Except(dgvlist2).ToList();
            var missing2 = dgvlist2.Except(dgvlist1).ToList();

            string result1 = "";
            string result2 = "";
            // The names are assigned crosswise: names found only in list 2 are reported as missing
            // in Folder 1. In the example above, "c" appears under "Files missing in Folder 2". If
            // both differences are empty, no message is shown.
            foreach (string str in missing2) result1 += str + "\n";
            foreach (string str in missing1) result2 += str + "\n";

            if (result1 != "" && result2 != "") CsConf.ShowMsg("The number of files is not the same in both lists." +
                "\n\nFiles missing in Folder 1:\n" + result1 + "\n\nFiles missing in Folder 2: \n" + result2);
            else if (result1 != "" && result2 == "") CsConf.ShowMsg("The number of files is not the same in both lists.\n\nFiles missing in Folder 1:\n" + result1);
            else if (result1 == "" && result2 != "") CsConf.ShowMsg("The number of files is not the same in both lists.\n\nFiles missing in Folder 2:\n" + result2);
        }
        private void GoCompare()
        {
            // Only called after ListsAreIdentical returns true, so both grids have equal counts
            // and are sorted, and row i of each forms one pair.
            FilesComparison filesComparison = new FilesComparison();

            filesComparison.DirPath1 = txtInFolder1.Text;
            filesComparison.DirPath2 = txtInFolder2.Text;

            filesComparison.SortVariables = sortVarChkBox.Checked;
            filesComparison.SortObservations = sortObsChkBox.Checked;

            for (int i = 0; i < dgvFiles1.Rows.Count; i++)
            {
                var fileComparison = new FileComparison();

                fileComparison.FileName1 = dgvFiles1[0, i].Value.ToString();
                fileComparison.FilePath1 = Path.Combine(filesComparison.DirPath1, fileComparison.FileName1);

                fileComparison.FileName2 = dgvFiles2[0, i].Value.ToString();
                fileComparison.FilePath2 = Path.Combine(filesComparison.DirPath2, fileComparison.FileName2);
                filesComparison.ListFileComparison.Add(fileComparison);
            }
            // Disables every top-level control while the worker runs, so the grids and buttons
            // can't change mid-run; the completion handler enables them again.
            foreach (Control ctrl in Controls)
                ctrl.Enabled = false;
            // The worker needs no cancellation or progress; the FilesComparison object is passed
            // in as the argument and comes back as the result.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWord_Compare_Start;
            backgroundWorker.RunWorkerCompleted += Background_Compare_Completed;
            backgroundWorker.RunWorkerAsync(filesComparison);
        }
        /// <summary>
        /// Runs off the UI thread, so it must not touch the grids or text boxes; everything it
        /// needs travels in e.Argument.
        /// </summary>
        private void BackgroundWord_Compare_Start(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var filesComparison = e.Argument as FilesComparison;
            if (filesComparison == null)
            {
                CsConf.ShowMsg("There is not files to compare.");
                return;
            }
            filesComparison.CompareDatasetFiles(true);
            // When the argument was not a FilesComparison, Result stays null and the completion
            // handler shows nothing further.
            e.Result = filesComparison;
        }
        private void Background_Compare_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The form is enabled and activated again before the result is checked, whatever the
            // outcome.
            CsConf.SafeInvoke(this, () =>
            {
                foreach (Control ctrl in Controls)
                    ctrl.Enabled = true;
                Activate();
            });
            var filesComparison = e.Result as FilesComparison;
            if (filesComparison != null)
            {
                // Only an explicit false from ComparisonEndedWithoutErrors produces the error
                // message; a successful run ends silently here.
                if (filesComparison.ComparisonEndedWithoutErrors == false)
                    CsConf.ShowMsg("Comparison process ended due to errors encountered.");
            }
        }
    }
}
