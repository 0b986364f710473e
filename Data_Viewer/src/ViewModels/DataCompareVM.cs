/*
 * Drives a comparison between two folders' worth of files shown in two grids. ClickCommand runs
 * ListsAreIdentical, which copies the names in dg1 and dg2 into two lists, sorts them and checks
 * that they pair up. It then either calls DoCompare, which builds a FilesComparison from the
 * index-matched pairs and runs it on a BackgroundWorker, or calls CheckMissingFiles to report the
 * names found on only one side. colorRows and removeMismatch work separately on the grids'
 * ItemsSource, matching names without their extensions, to paint unmatched rows red or drop them
 * from Dg1Files and Dg2Files. dataset1FullPath and dataset2FullPath are the folders that each name
 * is joined to in DoCompare.
 */
using Common;
using Common.Workers;
using Data_Viewer.Commands;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WordCompare;
using static WordCompare.CompareDocs;
using System.IO;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Data_Viewer.ViewModels
{
    public class DataCompareVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing collections that removeMismatch removes unmatched names from and then rebinds to
        /// dg1 and dg2; they are not created here, so they must be assigned before removeMismatch
        /// finds a mismatch.
        /// </summary>
        public ObservableCollection<string> Dg1Files { get; set; }
        public ObservableCollection<string> Dg2Files { get; set; }

        /// <summary>
        /// Copied onto the FilesComparison in DoCompare when each comparison starts.
        /// </summary>
        public bool SortVariables { get; set; }
        public bool SortObservations { get; set; }

        /// <summary>
        /// Folder paths; colorRows and removeMismatch do nothing unless both are non-empty, and
        /// DoCompare joins each listed file name onto them with Path.Combine.
        /// </summary>
        public string dataset1FullPath { get; set; }
        public string dataset2FullPath { get; set; }
        /// <summary>
        /// The two grids being compared; ListsAreIdentical reads their Items as strings, while
        /// colorRows and removeMismatch read their ItemsSource and row containers.
        /// </summary>
        public DataGrid dg1 { get; set; }
        public DataGrid dg2 { get; set; }

        private ICommand _clickCommand;
        private bool _canExecute;

        /// <summary>
        /// Filled and sorted by ListsAreIdentical, then read by CheckMissingFiles or DoCompare;
        /// DoCompare pairs entry i of one list with entry i of the other, so both must have the
        /// same count.
        /// </summary>
        public List<string> filesToCompareList1 = new List<string>();
        public List<string> filesToCompareList2 = new List<string>();

        public DataCompareVM()
        {
            _canExecute = true;

        }

        /// <summary>
        /// Rebuilds both lists from the grids on every click, so a comparison always uses what the
        /// grids show at that moment.
        /// </summary>
        private void ListsAreIdentical()
        {
            filesToCompareList1.Clear();
            filesToCompareList2.Clear();

            foreach (string name in dg1.Items)
            {
                filesToCompareList1.Add(name);
            }

            foreach (string name in dg2.Items)
            {
                filesToCompareList2.Add(name);
            }




            // Equal counts allow pairwise comparison; any other count goes to CheckMissingFiles
            // and no comparison runs.
            if (filesToCompareList1.Count == filesToCompareList2.Count)
            {



                // Sorting both lists lines up same-named files at the same index, whatever order
                // the grids show. For example, ["b.csv","a.csv"] and ["c.csv","A.CSV"] sort to
                // a.csv/A.CSV, which match ignoring case, and b.csv/c.csv, which raise a prompt
                // for row 2.
                filesToCompareList1.Sort();
                filesToCompareList2.Sort();


                for (int i = 0; i < filesToCompareList1.Count; i++)
                {
                    string file1 = filesToCompareList1[i];
                    string file2 = filesToCompareList2[i];

                    if (!file1.Equals(file2, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Answering anything but Yes for any single row abandons the whole
                        // comparison, not just that pair.
                        if (CsConf.ShowMsgYesNo("Files names at row number " + (i + 1) + " are different: \'" + file1 + "\' and \'" + file2 + "\'. Compare files anyway?") != System.Windows.Forms.DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
                // Reached only when every row matched or the user accepted every mismatch.
                DoCompare();
            }
            else
            {
                CheckMissingFiles();
            }

        }

        /// <summary>
        /// Except uses the default case-sensitive comparison and removes duplicates. If the counts
        /// differ only because one side holds repeated names, both differences are empty and no
        /// message is shown.
        /// </summary>
        private void CheckMissingFiles()
        {
            // missing1 holds names only in list 1, which are reported as missing in Folder 2;
            // missing2 holds names only in list 2, which are reported as missing in Folder 1.
            List<string> missing1 = filesToCompareList1.Except(filesToCompareList2).ToList();
            List<string> missing2 = filesToCompareList2.Except(filesToCompareList1).ToList();

            String _missingFilesD1 = "";
            String _missingFilesD2 = "";

            foreach (String name in missing2)
            {
                _missingFilesD1 += name + "\n";
            }
            foreach (String name in missing1)
            {
                _missingFilesD2 += name + "\n";
            }

            // Picks the message by which side has missing names, so a section is left out when it
            // would be empty.
            if (_missingFilesD1 != "" && _missingFilesD2 != "")
            {
                CsConf.ShowMsg("The number of files is not the same in both lists.\n\n" +
                            "Files missing in Folder 1:\n" +
                            _missingFilesD1 + "\n\nFiles missing in Folder 2: \n" + _missingFilesD2);
            }
            else if (_missingFilesD1 != "" && _missingFilesD2 == "")
            {
                CsConf.ShowMsg("The number of files is not the same in both lists.\n\n" +
                            "Files missing in Folder 1:\n" +
                            _missingFilesD1);
            }
            else if (_missingFilesD1 == "" && _missingFilesD2 != "")
            {
                CsConf.ShowMsg("The number of files is not the same in both lists.\n\n" +
                            "Files missing in Folder 2:\n" +
                            _missingFilesD2);
            }
        }

        /// <summary>
        /// Paints each dg1 and dg2 row white if some row in the other grid has the same file name
        /// without its extension, and red otherwise; for example, "data.csv" matches "data.xpt". It
        /// returns true only if at least one red row was painted.
        /// </summary>
        public bool colorRows()
        {
            if (!string.IsNullOrEmpty(dataset1FullPath) && !string.IsNullOrEmpty(dataset2FullPath))
            {
                try
                {
                    System.Collections.IEnumerable dg1DataGridItems = dg1.ItemsSource;
                    System.Collections.IEnumerable dg2DataGridItems = dg2.ItemsSource;

                    if (dg1DataGridItems != null && dg2DataGridItems != null)
                    {
                        bool missingFilesDetected = false;

                        foreach (object value1 in dg1DataGridItems)
                        {
                            bool rowDontMove = false;
                            
                            foreach (object value2 in dg2DataGridItems)
                            {
                                // This is an every-against-every scan, so the cost grows with the
                                // product of the two item counts.
                                if (Path.GetFileNameWithoutExtension(value1.ToString()) == Path.GetFileNameWithoutExtension(value2.ToString()))
                                {
                                    // ContainerFromItem returns null for rows the grid has not
                                    // generated, such as rows scrolled out of view under
                                    // virtualization. Those rows are left uncolored.
                                    DataGridRow row = dg1.ItemContainerGenerator.ContainerFromItem(value1) as DataGridRow;
                                    if (row != null)
                                        row.Background = Brushes.White;

                                    rowDontMove = true;
                                }
                            }

                            // No row in the other grid matched, so the row is marked red.
                            // missingFilesDetected is set only when a row container exists to be
                            // painted.
                            if (!rowDontMove)
                            {
                                DataGridRow row = dg1.ItemContainerGenerator.ContainerFromItem(value1) as DataGridRow;

                                if (row != null)
                                {
                                    row.Background = Brushes.Red;
                                    missingFilesDetected = true;
                                }
                            }
                            rowDontMove = false;
                        }

                        foreach (object value2 in dg2DataGridItems)
                        {
                            bool rowDontMove = false;
                            foreach (object value1 in dg1DataGridItems)
                            {
                                if (Path.GetFileNameWithoutExtension(value2.ToString()) == Path.GetFileNameWithoutExtension(value1.ToString()))
                                {
                                    DataGridRow row = dg2.ItemContainerGenerator.ContainerFromItem(value2) as DataGridRow;
                                    if (row != null)
                                        row.Background = Brushes.White;

                                    rowDontMove = true;
                                }
                            }

                            if (!rowDontMove)
                            {
                                DataGridRow row = dg2.ItemContainerGenerator.ContainerFromItem(value2) as DataGridRow;

                                if (row != null)
                                {
                                    row.Background = Brushes.Red;
                                    missingFilesDetected = true;
                                }
                            }
                            rowDontMove = false;
                        }
                        if (missingFilesDetected)
                            return true;

                        return false;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown while scanning or painting is shown to the user and
                    // reported as "no missing files".
                    CsConf.ShowMsg("Error while coloring missing files.\n\n" + ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes from Dg1Files and Dg2Files every name with no counterpart in the other grid,
        /// using the same extension-free name match as colorRows. It does nothing unless both paths
        /// are set and both grids have an ItemsSource.
        /// </summary>
        public void removeMismatch()
        {
            if (!string.IsNullOrEmpty(dataset1FullPath) && !string.IsNullOrEmpty(dataset2FullPath))
            {
                System.Collections.IEnumerable dg1DataGridItems = dg1.ItemsSource;
                System.Collections.IEnumerable dg2DataGridItems = dg2.ItemsSource;
                if (dg1DataGridItems != null && dg2DataGridItems != null)
                {
                    try
                    {
                        List<string> wrongFolder1 = new List<string>();
                        List<string> wrongFolder2 = new List<string>();
                        // Unmatched names are collected first and removed only after both scans
                        // finish, so neither source is changed while it is still being enumerated.
                        foreach (object value1 in dg1DataGridItems)
                        {
                            bool isDetected = false;
                            foreach (object value2 in dg2DataGridItems)
                            {
                                if (Path.GetFileNameWithoutExtension(value1.ToString()) == Path.GetFileNameWithoutExtension(value2.ToString()))
                                {
                                    isDetected = true;
                                }
                            }
                            if (!isDetected)
                            {
                                wrongFolder1.Add(value1.ToString());
                            }

                            isDetected = false;
                        }

                        foreach (object value2 in dg2DataGridItems)
                        {
                            bool isDetected = false;
                            foreach (object value1 in dg1DataGridItems)
                            {
                                if (Path.GetFileNameWithoutExtension(value2.ToString()) == Path.GetFileNameWithoutExtension(value1.ToString()))
                                {
                                    isDetected = true;
                                }
                            }
                            if (!isDetected)
                            {
                                wrongFolder2.Add(value2.ToString());
                            }

                            isDetected = false;
                        }

                        // Walks each list from its last entry to its first.
                        // ObservableCollection.Remove deletes only the first equal entry, so each
                        // collected name removes one occurrence.
                        for (int i = wrongFolder1.Count; i > 0; i--)
                        {
                            Dg1Files.Remove(wrongFolder1[i-1]);
                            // Setting ItemsSource to null and back rebinds the grid to the updated
                            // collection; this repeats after every removal.
                            dg1.ItemsSource = null;
                            dg1.ItemsSource = Dg1Files;
                        }

                        for (int i = wrongFolder2.Count; i > 0; i--)
                        {
                            Dg2Files.Remove(wrongFolder2[i-1]);
                            dg2.ItemsSource = null;
                            dg2.ItemsSource = Dg2Files;

                        }


                    }
                    catch (Exception ex)
                    {
                        CsConf.ShowMsg("Error while removing missing files.\n\n"+ex.Message);
                    }
                }
            }
            
        }

        public ICommand ClickCommand
        {
            get
            {
                // Created on first access and then reused, so later changes to _canExecute do not
                // reach the existing command.
                return _clickCommand ?? (_clickCommand = new DataCompareCommands(() => ListsAreIdentical(), _canExecute));
            }
        }

        /// <summary>
        /// Relies on ListsAreIdentical having filled and sorted both lists to the same length; pair
        /// i joins entry i of each list to its own folder path.
        /// </summary>
        public void DoCompare()
        {
            FilesComparison files = new FilesComparison();

            files.DirPath1 = dataset1FullPath;
            files.DirPath2 = dataset2FullPath;

            files.SortVariables = SortVariables;
            files.SortObservations = SortObservations;

            for (int i = 0; i < filesToCompareList1.Count; i++)
            {
                FileComparison file = new FileComparison();

                file.FileName1 = filesToCompareList1[i];
                file.FilePath1 = Path.Combine(files.DirPath1, file.FileName1);

                file.FileName2 = filesToCompareList2[i];
                file.FilePath2 = Path.Combine(files.DirPath2, file.FileName2);

                files.ListFileComparison.Add(file);

            }

            // A new worker is made for each run, and its two handlers are attached before
            // RunWorkerAsync so that completion is never missed.
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += this.BackgroundWord_Compare_Start;
            backgroundWorker.RunWorkerCompleted += this.Background_Compare_Completed;

            backgroundWorker.RunWorkerAsync(files);
        }

        /// <summary>
        /// Runs on a thread-pool thread through BackgroundWorker.DoWork; the FilesComparison
        /// arrives as the argument passed to RunWorkerAsync.
        /// </summary>
        private void BackgroundWord_Compare_Start(object sender, DoWorkEventArgs e)
        {
            FilesComparison files = e.Argument as FilesComparison;

            // An empty list leaves e.Result unset, so the completion handler receives null and
            // shows nothing further.
            if (files.ListFileComparison.Count == 0)
            {
                CsConf.ShowMsg("There is not files to compare.");
            }
            else
            {
                files.CompareDatasetFiles(true);
                // Passing the same object back lets the completion handler read
                // ComparisonEndedWithoutErrors.
                e.Result = files;
            }
        }

        private void Background_Compare_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result, which follows an empty file list, skips the error check.
            FilesComparison files = e.Result as FilesComparison;

            if (files != null)
            {
                if (files.ComparisonEndedWithoutErrors == false)
                {
                    CsConf.ShowMsg("Comparison process ended due to errors encountered.");
                }

            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }

    }
}
