/*
 * Lets the user pick two sets of SAS or XPT files and passes them to a DataCompareVM for
 * comparison. Each browse keeps the folder of the first chosen file, lists the chosen file names
 * in its grid, and hands both the names and the grid to the view model. Whenever grid rows load or
 * unload, colorRows decides whether the row holding the remove-mismatches control is shown. Remove
 * and Compare do nothing until both folders have been chosen. Compare makes the view model the
 * data context only at that point.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComboCheckBox;
using CommonWPF.Views.Windows;
using Encoding = System.Text.Encoding;
using Microsoft.Win32;
using Data_Viewer.ViewModels;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for CompareWindows.xaml
    /// </summary>
    public partial class CompareWindows : ChromeWindow
    {
        DataCompareVM dcvm;
        public CompareWindows()
        {
            InitializeComponent();
            // The remove-mismatches row starts collapsed until colorRows reports something to
            // remove.
            RemoveRedRows.Height = new GridLength(0);
            dcvm = new DataCompareVM();
        }

        /// <summary>
        /// These stay null until the matching browse succeeds; remove_Click and Compare_Click check
        /// them as a guard.
        /// </summary>
        private string dataset1FullPath = null;

        private string dataset2FullPath = null;


        private void BrowseFiles1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog OpenDataDialog = new System.Windows.Forms.OpenFileDialog();
            OpenDataDialog.Filter = "All Supported Files (*.sas7bdat;*.xpt)|*.sas7bdat;*.xpt|SAS Files (*.sas7bdat*)|*.sas7bdat*|XPT Files (*.xpt*)|*.xpt*";
            // FilterIndex is 1-based, so this selects the combined "All Supported Files" entry.
            OpenDataDialog.FilterIndex = 1;
            OpenDataDialog.Multiselect = true;
            if (OpenDataDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = OpenDataDialog.FileName;
                // Only the folder of the first selected file is kept; SafeFileNames holds bare
                // names, so every name is later read from this folder.
                folder1.Text = System.IO.Path.GetDirectoryName(filename);

                dataset1FullPath = folder1.Text;
                dcvm.dataset1FullPath = dataset1FullPath;
                string[] safeFiles = OpenDataDialog.SafeFileNames;
                List<string> files = new List<string>();
                foreach (string file in safeFiles)
                {
                    files.Add(file);
                }
                dgFiles1.ItemsSource = files;
                dcvm.Dg1Files = new ObservableCollection<string>(files);
                // The view model also gets the grid itself, not only the names.
                dcvm.dg1 = dgFiles1;
            }
        }

        private void BrowseFiles2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog OpenDataDialog = new System.Windows.Forms.OpenFileDialog();
            OpenDataDialog.Filter = "All Supported Files (*.sas7bdat;*.xpt)|*.sas7bdat;*.xpt|SAS Files (*.sas7bdat*)|*.sas7bdat*|XPT Files (*.xpt*)|*.xpt*";
            OpenDataDialog.FilterIndex = 1;
            OpenDataDialog.Multiselect = true;
            if (OpenDataDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = OpenDataDialog.FileName;
                folder2.Text = System.IO.Path.GetDirectoryName(filename);

                dataset2FullPath = folder2.Text;
                dcvm.dataset2FullPath = dataset2FullPath;
                string[] safeFiles = OpenDataDialog.SafeFileNames;
                List<string> files = new List<string>();
                foreach (string file in safeFiles)
                {
                    files.Add(file);
                }
                dgFiles2.ItemsSource = files;
                dcvm.Dg2Files = new ObservableCollection<string>(files);
                dcvm.dg2 = dgFiles2;
            }
        }

        /// <summary>
        /// Cancelling every edit keeps both file grids read-only.
        /// </summary>
        private void dgFiles1_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;
        }

        private void dgFiles2_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Runs once per loaded row. colorRows answers whether the mismatch row is shown at auto
        /// height or collapsed to 0.
        /// </summary>
        private void dgFiles_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (dcvm.colorRows()) RemoveRedRows.Height = new GridLength(1, GridUnitType.Auto);
            else RemoveRedRows.Height = new GridLength(0);
        }

        private void dgFiles_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            // Clears the view model's compare lists and hands it both grids again before colorRows
            // recomputes from the grids' current contents.
            dcvm.filesToCompareList1.Clear();
            dcvm.filesToCompareList2.Clear();
            dcvm.dg1 = dgFiles1;
            dcvm.dg2 = dgFiles2;

            if (dcvm.colorRows()) RemoveRedRows.Height = new GridLength(1, GridUnitType.Auto);
            else RemoveRedRows.Height = new GridLength(0);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            if (dataset1FullPath == null || dataset2FullPath == null) return;
            // Refreshes both name lists from the rows the grids show now before removeMismatch
            // runs.
            dcvm.Dg1Files = new ObservableCollection<string>(dgFiles1.Items.Cast<string>().ToList());
            dcvm.Dg2Files = new ObservableCollection<string>(dgFiles2.Items.Cast<string>().ToList());
            dcvm.removeMismatch();
        }

        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            if (dataset1FullPath == null || dataset2FullPath == null) return;
            // Reads both sort check boxes through IsChecked.Value, copying the two sort options
            // onto the view model.
            dcvm.SortVariables = sortVarChk.IsChecked.Value;
            dcvm.SortObservations = sortObsChk.IsChecked.Value;
            // Bindings in the XAML reach dcvm only from here on, so the comparison view starts
            // when Compare is first clicked.
            this.DataContext = dcvm;
        }
    }
}
