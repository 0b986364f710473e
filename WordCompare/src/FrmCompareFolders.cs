/*
 * Lets the user pick two input folders and an output folder, lists the .rtf, .sas and .sas7bdat
 * files of each input folder in its own grid, and compares the files row by row. Each time a grid
 * is filled or loses rows, Functions.colorRows recolours both grids, and its result shows or hides
 * the remove button. OK checks the folders, the lists and FrmCompareDatasets.ListsAreIdentical
 * before GoCompare builds a FilesComparison. That comparison runs on a BackgroundWorker, and the
 * completion handler re-enables the form and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static WordCompare.CompareDocs;
using Components;

namespace WordCompare
{
    /// <summary>
    /// Compares the documents of two folders pair by pair into diff documents with tracked changes,
    /// and an Excel summary, written to an output folder.
    /// </summary>
    public partial class FrmCompareFolders : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        /// <summary>
        /// Start folder for the folder dialogs when their text box is empty; it is used only if it
        /// exists.
        /// </summary>
        private readonly string defaultfolder;
        /// <summary>
        /// An empty path hides the help button.
        /// </summary>
        private readonly string helpfilepath;

        /// <summary>
        /// Passes an empty help path, so the help button stays hidden.
        /// </summary>
        public FrmCompareFolders(string defaultfolder) : this(defaultfolder, "")
        {
        }
        public FrmCompareFolders(string defaultfolder, string helpfilepath)
        {
            // Must run first, because the lines below use the controls it creates.
            InitializeComponent();
            this.defaultfolder = defaultfolder;
            this.helpfilepath = helpfilepath;
            // Stays hidden until colorRows reports a result that shows it.
            btnRemoveFiles.Visible = false;
            btnHelp.Visible = !string.IsNullOrEmpty(helpfilepath);
            // The designer sets chkFewPages.Checked before it wires CheckedChanged, so the handler
            // never ran for that value; this line brings the page box in step with it.
            nudUpperPage.Enabled = chkFewPages.Checked;
        }
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(txtInFolder1.Text) || !Directory.Exists(txtInFolder2.Text))
            {
                CsConf.ShowMsg("Please select the two folders to compare.");
                return;
            }
            // The diff documents and the report are written there, so it is asked for when missing.
            if (txtOutFolder.Text.Length == 0) btnspecOutFolder_Click(sender, e);
            // Checked again because the user may have cancelled the output folder dialog, which
            // leaves the box empty.
            if (txtOutFolder.Text.Length == 0) return;
            try
            {
                // Does nothing if the folder already exists; an invalid path or a refused write
                // lands in the catch.
                Directory.CreateDirectory(txtOutFolder.Text);
            }
            catch (Exception ex)
            {
                CsConf.ShowMsg("The output folder cannot be created.\n" + ex.Message);
                return;
            }
            if (dgvFiles1.Rows.Count == 0 || dgvFiles2.Rows.Count == 0)
            {
                CsConf.ShowMsg("Please select files to compare.");
                return;
            }
            // GoCompare runs only when ListsAreIdentical returns true for the two grids.
            if (FrmCompareDatasets.ListsAreIdentical(dgvFiles1, dgvFiles2)) GoCompare();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void btnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the file with its associated program; any failure is shown rather than
                // thrown.
                Process.Start(helpfilepath);
            }
            catch (Exception ex)
            {
                CsConf.ShowMsg("The help file cannot be opened.\n" + ex.Message);
            }
        }
        /// <summary>
        /// A folder dialog that starts at the given folder, else at the default folder when it exists.
        /// </summary>
        private FolderBrowserDialogPathEntry FolderDialog(string description, bool shownewfolder, string startfolder)
        {
            FolderBrowserDialogPathEntry fbd = new FolderBrowserDialogPathEntry();
            fbd.ShowNewFolderButton = shownewfolder;
            fbd.Description = description;
            // A non-empty start folder is used even if it no longer exists; the default is only a
            // fallback.
            if (startfolder.Length > 0) fbd.SelectedPath = startfolder;
            else if (Directory.Exists(defaultfolder)) fbd.SelectedPath = defaultfolder;
            return fbd;
        }
        private void btnspecFolder1_Click(object sender, EventArgs e)
        {
            FolderBrowserDialogPathEntry fbd = FolderDialog("Select a folder of documents", false, txtInFolder1.Text);
            // Any result other than Cancel is taken as a choice.
            if (fbd.ShowDialog() != DialogResult.Cancel)
            {
                txtInFolder1.Text = fbd.SelectedPath;
                RefreshGridView(dgvFiles1, fbd.SelectedPath, true);
            }
        }
        private void btnspecFolder2_Click(object sender, EventArgs e)
        {
            // When folder 1 exists, the dialog starts there.
            FolderBrowserDialogPathEntry fbd = FolderDialog("Select a folder of documents", false,
                Directory.Exists(txtInFolder1.Text) ? txtInFolder1.Text : txtInFolder2.Text);
            if (fbd.ShowDialog() != DialogResult.Cancel)
            {
                txtInFolder2.Text = fbd.SelectedPath;
                RefreshGridView(dgvFiles2, fbd.SelectedPath, true);
            }
        }
        private void btnspecOutFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialogPathEntry fbd = FolderDialog("Select the output folder", true, txtOutFolder.Text);
            if (fbd.ShowDialog() != DialogResult.Cancel)
            {
                txtOutFolder.Text = fbd.SelectedPath;
            }
        }
        /// <summary>
        /// Clears the grid first, so a folder that does not exist leaves it empty, and then
        /// recolours both grids against each other.
        /// </summary>
        private void RefreshGridView(ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgv, string folder, bool showMsg)
        {
            dgv.Rows.Clear();
            DirectoryInfo di = new DirectoryInfo(folder);
            if (!di.Exists)
            {
                if (showMsg) CsConf.ShowMsg("Please select an existing folder to list files");
                return;
            }
            // The three kinds that the compare and its report know: the .rtf and .sas outputs and
            // the datasets; names starting with "~" are Word's lock files.
            var extensions = new List<string> { ".rtf", ".sas", ".sas7bdat" };
            // Only the top level is listed, and the extension is lower-cased, so "Table.RTF" is
            // kept while "~$Table.rtf" and "data.csv" are not.
            foreach (FileInfo fi in di.GetFiles("*.*", SearchOption.TopDirectoryOnly)
                                  .Where(f => extensions.Contains(f.Extension.ToLower())).ToArray())
            {
                if (!fi.Name.StartsWith("~")) dgv.Rows.Add(fi.Name);
            }
            Functions f = new Functions();
            // Runs after every refill, so the button reflects the current pair of lists.
            btnRemoveFiles.Visible = f.colorRows(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2);
        }
        /// <summary>
        /// Shared by both grids: after any removal the remaining rows are recoloured and the button
        /// is shown or hidden again.
        /// </summary>
        private void dgvFiles_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            Functions f = new Functions();
            btnRemoveFiles.Visible = f.colorRows(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2);
        }
        private void btnRemoveFiles_Click(object sender, EventArgs e)
        {
            Functions f = new Functions();
            f.removeMismatch(txtInFolder1.Text, txtInFolder2.Text, dgvFiles1, dgvFiles2);
        }
        private void chkFewPages_CheckedChanged(object sender, EventArgs e)
        {
            nudUpperPage.Enabled = chkFewPages.Checked;
        }
        /// <summary>
        /// Copies the form's settings into a FilesComparison and starts it in the background.
        /// </summary>
        private void GoCompare()
        {
            FilesComparison filesComparison = new FilesComparison();

            filesComparison.DirPath1 = txtInFolder1.Text;
            filesComparison.DirPath2 = txtInFolder2.Text;
            filesComparison.DirPathOut = txtOutFolder.Text;
            filesComparison.FewPages = chkFewPages.Checked;
            filesComparison.UpperPage = (int)nudUpperPage.Value;
            filesComparison.ExcludeLargeFiles = chkExcludeLargeFiles.Checked;
            filesComparison.CreateExcelDiffReport = chkExcelReport.Checked;

            // Row i of grid 1 is paired with row i of grid 2, so both grids must list files in the
            // same order, and grid 2 needs at least as many rows.
            for (int i = 0; i < dgvFiles1.Rows.Count; i++)
            {
                var fileComparison = new FileComparison();

                fileComparison.FileName1 = dgvFiles1[0, i].Value.ToString();
                fileComparison.FilePath1 = Path.Combine(filesComparison.DirPath1, fileComparison.FileName1);

                fileComparison.FileName2 = dgvFiles2[0, i].Value.ToString();
                fileComparison.FilePath2 = Path.Combine(filesComparison.DirPath2, fileComparison.FileName2);
                // This option is set on each pair's Diff, not on the whole comparison.
                fileComparison.Diff.IgnoreDiffInProgramLine = chkIgnoreProgramLines.Checked;
                filesComparison.ListFileComparison.Add(fileComparison);
            }
            // The form's only direct child is kryptonPanel1, so disabling it also disables every
            // control on it during the run.
            foreach (Control ctrl in Controls)
                ctrl.Enabled = false;
            // The worker keeps the window responsive, and the FilesComparison travels to it as the
            // argument.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWord_Compare_Start;
            backgroundWorker.RunWorkerCompleted += Background_Compare_Completed;
            backgroundWorker.RunWorkerAsync(filesComparison);
        }
        /// <summary>
        /// Runs on the worker thread, so it touches no controls and hands the comparison back
        /// through e.Result.
        /// </summary>
        private void BackgroundWord_Compare_Start(object sender, DoWorkEventArgs e)
        {
            var filesComparison = (FilesComparison)e.Argument;
            filesComparison.CompareDocuments(true);
            e.Result = filesComparison;
        }
        private void Background_Compare_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enables the form on the UI thread before the error check, so the form is usable
            // again even after a failure.
            CsConf.SafeInvoke(this, () =>
            {
                foreach (Control ctrl in Controls)
                    ctrl.Enabled = true;
                Activate();
            });
            // When DoWork threw, e.Error is set and reading e.Result would throw, hence the early
            // return.
            if (e.Error != null)
            {
                CsConf.ShowMsg("An error has been encountered during the comparison.\n" + e.Error.Message);
                return;
            }
            var filesComparison = (FilesComparison)e.Result;
            // A failed run keeps its output but ends with only a short message.
            if (filesComparison.ComparisonEndedWithoutErrors == true)
            {
                // Without a report it names the output folder; with one, it asks whether to open
                // the report.
                if (!filesComparison.CreateExcelDiffReport)
                    CsConf.ShowMsg("Comparison completed. The diff documents are in the folder '" + filesComparison.DirPathOut + "'.");
                else if (CsConf.ShowMsgYesNo("Comparison completed. Open the Excel diff report?") == DialogResult.Yes)
                    filesComparison.OpenComparisonReport();
            }
            else
            {
                CsConf.ShowMsg("Comparison process ended due to errors encountered.");
            }
        }
    }
}
