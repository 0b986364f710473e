/*
 * Runs a SQL workbench over a SQLite file built from project datasets: Initialize, Import and
 * RefreshDatasets convert SAS/XPT, CSV/TXT and RData files through CsSQL and keep the returned
 * path in SQLFilePath, which the query and tree methods read. QueryTab setters publish through the
 * event aggregator into SQLQuery; Execute splits that text with GetSQLQueries, runs the statements
 * in order, and GetDataset turns successful SELECT results into grid tabs carrying formats from
 * matching project variables. Query folders are stored as nested Path elements in an XML file,
 * which LoadQueryTreeView and SearchNode turn into QueryFolder trees and AddQueryPath,
 * CreateDirectoryNode and RemoveFolder edit.
 */
using CommonWPF.Views.Messages;
using Data_Viewer.Commands;
using Data_Viewer.IO;
using Data_Viewer.Models;
using Data_Viewer.Models.Event;
using EventInstance = Data_Viewer.Models.Event.EventInstance;
using Data_Viewer.Models.SQL;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.RibbonBars;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows.SQL;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.Formats;
using DataModel.Extensions;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using SAS;
using Utilities.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Linq;
using RDotNet;
using Common.SQL.Functions;
using CommonWPF;
using DataModel.Data.DataFiles.Variables;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.PubSubEvents;
using Components;

namespace Data_Viewer.ViewModels
{
    public class SQLExecuterVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Aggregator that carries three kinds of message here: QueryTab changes (copied into
        /// SQLQuery), string[] rename pairs (applied to open tabs), and the DatasetProperties that
        /// OpenProperties publishes for the properties window.
        /// </summary>
        private IEventAggregator iEventAggregator;

        /// <summary>
        /// Backing field for the lazily created shared instance. The constructor stays public, so
        /// other instances can exist, and _log, _datatables and _queryfolders are static: a second
        /// construction replaces those collections for every instance.
        /// </summary>
        static SQLExecuterVM _instance = null;
        /// <summary>
        /// Set to true once Import passes its project-file check, and set back to false when Import
        /// has finished converting and logging.
        /// </summary>
        public bool Importing { get; set; } = false;
        /// <summary>
        /// The first read builds the instance with the application-wide EventInstance aggregator;
        /// later reads return that same object.
        /// </summary>
        public static SQLExecuterVM Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SQLExecuterVM(EventInstance.EventAggregator);

                return _instance;
            }
        }

        /// <summary>
        /// Default folder for query files. LoadQueryTreeView creates it, with a starter Query.sql,
        /// when it is missing. New tab names are generated against it, and SaveToFile does not
        /// offer to register it as an extra query folder.
        /// </summary>
        public string LocalPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MidaLia\\Local";
        /// <summary>
        /// XML registry of query folders: RootNode contains Paths, which holds top-level Path
        /// elements, each with a Path attribute naming a directory. Path elements nested inside
        /// another stand for subfolders shown beneath it in the query tree.
        /// </summary>
        static string XMLFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MidaLia\\querypaths.xml";

        private string MidaLiaSQLLibraryPath = @"N:\Software\MidaLia\DataSly\SQL libraries";

        string _sqlquery;
        /// <summary>
        /// Text that GetSQLQueries splits into statements when Execute runs. It is filled by the
        /// QueryTab subscriber in the constructor and by the SelectedQueryTab setter.
        /// </summary>
        public string SQLQuery
        {
            get => _sqlquery;
            set
            {
                _sqlquery = value;
                OnPropertyChanged("SQLQuery");
            }
        }

        /// <summary>
        /// Status line text. Initialize, Import, Execute and QueryTable set it, and some of them do
        /// so from inside Task.Run on a pool thread.
        /// </summary>
        string _executionstatus = "Ready";
        public string ExecutionStatus
        {
            get => _executionstatus;
            set
            {
                _executionstatus = value;
                OnPropertyChanged("ExecutionStatus");
            }

        }

        /// <summary>
        /// Table chosen in the dataset tree. QueryTable, OpenProperties and ViewDatasly read its
        /// TableName, Columns and RowCount, so it must be set before those commands run.
        /// </summary>
        SQLTableTreeViewVM.TreeTable _selectedtable;
        public SQLTableTreeViewVM.TreeTable SelectedTable
        {
            get => _selectedtable;
            set
            {
                _selectedtable = value;
                OnPropertyChanged("SelectedTable");
            }
        }

        /// <summary>
        /// Folder chosen in the query tree. AddQuery creates its new file in this folder's Path,
        /// RenameFolder puts it into edit mode, and AddQueryPath reassigns it while it creates a
        /// subfolder.
        /// </summary>
        QueryFolder _selectedqueryfolder;
        public QueryFolder SelectedQueryFolder
        {
            get => _selectedqueryfolder;
            set
            {
                _selectedqueryfolder = value;
                OnPropertyChanged("SelectedQueryFolder");
            }
        }

        Query _selectedquery;
        public Query SelectedQuery
        {
            get => _selectedquery;
            set
            {
                _selectedquery = value;
                OnPropertyChanged("SelectedQuery");
            }
        }


        /// <summary>
        /// Static log shared by every instance. Import code adds to it directly after an await,
        /// while Execute and QueryTable post their additions to the dispatcher.
        /// </summary>
        private static ObservableCollection<LogMessage> _log;
        public ObservableCollection<LogMessage> Log
        {
            get => _log;
            set
            {
                _log = value;
                OnPropertyChanged("Log");
            }
        }

        /// <summary>
        /// Result grids of the last run. Execute empties this collection and then appends one
        /// DatasetTabItemVM for each SELECT that succeeded; QueryTable appends a grid for "View".
        /// </summary>
        private ObservableCollection<TabItemVM> _outputTabItems;
        public ObservableCollection<TabItemVM> OutputTabItems
        {
            get => _outputTabItems;
            set
            {
                _outputTabItems = value;
                OnPropertyChanged("OutputTabItems");
            }
        }

        /// <summary>
        /// Result tab whose Header ViewDatasly reads when it is called with "OutputWindow", in
        /// order to rebuild the query behind that grid.
        /// </summary>
        TabItemVM _selectedoutputtabitem;
        public TabItemVM SelectedOutputTabItem
        {
            get => _selectedoutputtabitem;
            set
            {
                _selectedoutputtabitem = value;
                OnPropertyChanged("SelectedOutputTabItem");
            }
        }

        ObservableCollection<QueryTab> _querytabs;
        public ObservableCollection<QueryTab> QueryTabs
        {
            get => _querytabs;
            set
            {
                _querytabs = value;
                OnPropertyChanged("QueryTabs");
            }
        }

        /// <summary>
        /// The SelectedQueryTab setter reads Text from the new value right after assigning it, so
        /// the value must not be null.
        /// </summary>
        QueryTab _selectedquerytab;
        public QueryTab SelectedQueryTab
        {
            get => _selectedquerytab;
            set
            {
                _selectedquerytab = value;
                OnPropertyChanged("SelectedQueryTab");
                SQLQuery = SelectedQueryTab.Text; // Need to set text for ShowCompletion
            }
        }

        /// <summary>
        /// Static list behind the dataset tree. LoadDatasetTreeView clears the current list and
        /// then replaces it with a new one, so the setter raises the change notification.
        /// </summary>
        private static List<SQLTableTreeViewVM.TreeTable> _datatables;
        public List<SQLTableTreeViewVM.TreeTable> DataTables
        {
            get => _datatables;
            set
            {
                _datatables = value;
                OnPropertyChanged("DataTables");
            }
        }

        /// <summary>
        /// Static root folders of the query tree. LoadQueryTreeView clears the current collection
        /// and then swaps in a freshly built one.
        /// </summary>
        private static ObservableCollection<QueryFolder> _queryfolders;
        public ObservableCollection<QueryFolder> QueryFolders
        {
            get => _queryfolders;
            set
            {
                _queryfolders = value;
                OnPropertyChanged("QueryFolders");
            }
        }

        /// <summary>
        /// Busy flag set around the imports, queries and tree loads. Several of these methods set
        /// it from pool threads.
        /// </summary>
        private bool _isworking;

        public bool IsWorking
        {
            get => _isworking;
            set
            {
                _isworking = value;
                OnPropertyChanged("IsWorking");
            }
        }

        /// <summary>
        /// Command fields are created on the first read of the matching property and reused
        /// afterwards.
        /// </summary>
        private ICommand _importFilesCommand;
        private ICommand _opensqlCommand;
        private ICommand _executeCommand;
        private ICommand _saveCommand;
        private ICommand _refreshdatasetscommand;
        private ICommand _querytablecommand;
        private ICommand _propertiescommand;
        private ICommand _openfoldercommand;
        private ICommand _removefoldercommand;
        private ICommand _addqueryrcommand;
        private ICommand _openqueryrcommand;
        private ICommand _addquerypathcommand;
        private ICommand _renamefoldercommand;
        private ICommand _renamequeryrcommand;
        private ICommand _deletequeryrcommand;
        private ICommand _viewcommand;
        private ICommand _closequerycommand;
        private ICommand _clonequerycommand;
        private ICommand _TabPanelButtonClickCommand;

        public ICommand ImportCommand { get; set; }

        public ObservableCollection<RibbonMenuItemVM> OpenFilesSource { get; protected set; }
        public ObservableCollection<RibbonMenuItemVM> OpenFoldersSource { get; protected set; }

        /// <summary>
        /// Path of the SQLite file returned by the most recent CsSQL conversion that stored its
        /// result here. Execute, QueryTable, ViewDatasly and LoadDatasetTreeView all run against
        /// it.
        /// </summary>
        public string SQLFilePath { get; set; }

        /// <summary>
        /// Project datasets that have a file location, matched to SQLite tables by name. GetDataset
        /// copies variable formats from these datasets, OpenProperties reads their file dates, and
        /// a "Drop" in QueryTable removes the matching entry.
        /// </summary>
        private List<ProjectDataset> ProjectDatasets { get; set; }
        /// <summary>
        /// Files converted to SQLite after the user declined to add them to the project.
        /// OpenProperties falls back to them, matching a table by file name without its extension.
        /// </summary>
        private List<string> SQLOnlyDatasets { get; set; }

        /// <summary>
        /// Set to true at the end of Initialize, once both tree loads have been started.
        /// </summary>
        public bool Initialized { get; set; } = false;

        public SQLExecuterVM(IEventAggregator iEventAggregator)
        {
            this.iEventAggregator = iEventAggregator;


            DataTables = new List<SQLTableTreeViewVM.TreeTable>();
            QueryFolders = new ObservableCollection<QueryFolder>();
            Log = new ObservableCollection<LogMessage>();

            QueryTabs = new ObservableCollection<QueryTab>();

            OpenFilesSource = new ObservableCollection<RibbonMenuItemVM>();

            OpenFoldersSource = new ObservableCollection<RibbonMenuItemVM>();

            OutputTabItems = new ObservableCollection<TabItemVM>();

            ProjectDatasets = new List<ProjectDataset>();
            SQLOnlyDatasets = new List<string>();

            // Mirrors whichever tab changed last into SQLQuery: its selection when there is one,
            // otherwise its whole text. GetSQLQueries reads SQLQuery; SaveToFile reads the tab.
            iEventAggregator.GetEvent<PubSubEvent<QueryTab>>().Subscribe((query) =>
            {
                // If SelectedText Is not null or empty else use Full text
                if (!String.IsNullOrEmpty(query.SelectedText))
                    SQLQuery = query.SelectedText;
                else
                    SQLQuery = query.Text;
            });

            // Applies a rename pair where names[0] is the old file name and names[1] the new one.
            // For example, with "Query2.sql" renamed to "Sales.sql", the tab headed "Query2 *"
            // becomes "Sales" and its Path becomes the same directory plus "Sales.sql".
            iEventAggregator.GetEvent<PubSubEvent<string[]>>().Subscribe((names) =>
            {
                string oldVal = names[0];
                string val = names[1];

                // Matching drops " *" from the header and ".sql" from the old name, so "Query2 *"
                // and "Query2.sql" compare equal. The first matching tab is the one renamed.
                var queryTab = QueryTabs.Where(t => t.Header.Replace(" *","") == oldVal.Replace(".sql", "")).FirstOrDefault();

                if (queryTab != null)
                {
                    // Both branches set the header to the bare new name, which removes the " *"
                    // marker. The unsaved branch ends with IsSaved false, so that tab still counts
                    // as unsaved.
                    if (queryTab.IsSaved == false)
                    { 
                        queryTab.IsSaved = true;
                        queryTab.Header = val.Replace(".sql", "");
                        queryTab.Path = Path.Combine(Path.GetDirectoryName(queryTab.Path), queryTab.Header + ".sql");
                        queryTab.IsSaved = false;
                    }
                    else
                    { 
                        queryTab.Header = val.Replace(".sql", "");
                        queryTab.Path = Path.Combine(Path.GetDirectoryName(queryTab.Path), queryTab.Header + ".sql");
                    }
                }
            });
        }

        /// <summary>
        /// Builds ProjectDatasets from the open project and converts their files into the SQLite
        /// database. SAS and XPT files go to CsSQL in one batch call, while CSV/TXT and RData files
        /// are converted one file per call. Every call appends to the same LogLines and overwrites
        /// SQLFilePath, so the path of the last conversion wins. After logging, it starts both tree
        /// loads and opens a blank query tab.
        /// </summary>
        public async void Initialize()
        {
            foreach (var ds in MainWindowVM.Instance.TabControlVM.Project.Datasets)
            {
                ProjectDataset projectDataset = new ProjectDataset();
                projectDataset.Name = ds.Name;

                projectDataset.Dataset = ds;

                // Derived datasets and datasets without an ID are left out, because they have no
                // source file that could be converted.
                if (!ds.IsDerivedDataset && ds.ID != null)
                {
                    projectDataset.Location = ds.ID.Location;
                    ProjectDatasets.Add(projectDataset);
                }
            }

            List<string> LogLines = new List<string>();
            ExecutionStatus = "Importing Dataset(s)..";
            IsWorking = true;

            // Set to true when any log line looks like an error, which makes the status read
            // "Import failed.".
            bool importfailed = false;

            // Import main datasets

            SQLFilePath = await Task.Run(() => CsSQL.ConvertSASDatasetToSQLiteTable((from d in ProjectDatasets where !string.IsNullOrEmpty(d.Location) && (Path.GetExtension(d.Location) == ".sas7bdat" || Path.GetExtension(d.Location) == ".xpt") select d.Location).ToArray(), true, false, ref LogLines));
            // Extensions are compared exactly here, so "DATA.csv" matches but "DATA.CSV" does not.
            // The RData loop below lower-cases the extension before comparing.
            foreach (var dataset in ProjectDatasets.Where(d => !string.IsNullOrEmpty(d.Location) && (Path.GetExtension(d.Location) == ".csv" || Path.GetExtension(d.Location) == ".txt")))
            {
                // The text file is parsed into a DataTable on the calling thread using the
                // dataset's header flag and delimiter. Only the SQLite conversion runs inside
                // Task.Run.
                System.Data.DataTable mydt = Data_Viewer.IO.IOMethods.ConvertCSVToDataTable(dataset.Location, dataset.Dataset.HasHeader, dataset.Dataset.Delimiter);
                SQLFilePath = await Task.Run(() => CsSQL.ConvertDatatableToSQLiteTable(mydt, false, false, ref LogLines));
            }

            foreach (var dataset in ProjectDatasets.Where(d => !string.IsNullOrEmpty(d.Location) && Path.GetExtension(d.Location).ToLower() == ".rdata"))
            {
                // The dataset name is passed in lower case. A null table means there was nothing
                // to convert, and SQLFilePath is then left as it was.
                System.Data.DataTable dt = RDataFileIO.RDataToDataTable(dataset.Location, dataset.Name.ToLower());
                if (dt != null)
                    SQLFilePath = await Task.Run(() => CsSQL.ConvertDatatableToSQLiteTable(dt, false, false, ref LogLines));
            }

            // Log lines are classified by text alone: a case-sensitive "Error" or "Unable" marks a
            // line ERROR and fails the import, and anything else is logged as SUCCEEDED.
            if (LogLines.Count > 0)
            {
                foreach (string LogLine in LogLines)
                {
                    if (LogLine.Contains("Error") || LogLine.Contains("Unable"))
                    {
                        // Every log entry in this class stamps its time with the "T" long-time
                        // pattern of the es-ES culture.
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.ERROR });
                        importfailed = true;
                    }
                    else
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.SUCCEEDED });
                }
            }

            if (importfailed)
                ExecutionStatus = "Import failed.";
            else
                ExecutionStatus = "Import succeeded.";

            // LoadQueryTreeView only posts its work to the dispatcher, so awaiting it returns at
            // once. Initialized and the blank tab are therefore set before the query folders
            // appear.
            await Task.Run(() => LoadDatasetTreeView());
            await Task.Run(() => LoadQueryTreeView());

            IsWorking = false;
            Initialized = true;

            AddEmptyTab();
        }

        /// <summary>
        /// Adds a blank, unsaved tab whose header is the next free "Query" file name in LocalPath
        /// followed by " *". Its Path stays null, so saving it goes through the save dialog.
        /// </summary>
        public void AddEmptyTab()
        {

            // Setting Text in the initializer also publishes the tab, which sets SQLQuery to the
            // single space.
            string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(LocalPath, "Query.sql"));

            QueryTab queryTab = new QueryTab(EventInstance.EventAggregator) { Header = Path.GetFileNameWithoutExtension(NewFileNameFull) + " *", Text = " ", IsSaved = false, Path = null };

            QueryTabs.Add(queryTab);
            OnPropertyChanged("Queries");
        }

        public ICommand ImportFilesCommand
        {
            get
            {
                return _importFilesCommand ?? (_importFilesCommand = new ExecuteCommands(param => ImportFiles(param), true));
            }
        }

        /// <summary>
        /// With the argument "true", the file dialog opens in the newest SAS working session, taken
        /// as the most recently created folder starting with "_" under the temp directory's "SAS
        /// Temporary Files". Any other argument opens a plain dialog. Both routes pass the chosen
        /// files to Import.
        /// </summary>
        private void ImportFiles(object SASTemp)
        {
            if ((string)SASTemp == "true")
            {
                // A missing temp folder, or one with no "_" session folders, ends the command with
                // an error dialog before any file dialog opens.
                DirectoryInfo originalDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "SAS Temporary Files"));
                if (!originalDirectory.Exists)
                {
                    MessageDialog.Show("Error", null, $"Cannot find '{originalDirectory}'", "OK");
                    return;
                }

                DirectoryInfo[] folders = originalDirectory.GetDirectories("_*");
                if (folders.Length == 0)
                {
                    MessageDialog.Show("Error", null, $"Cannot find a SAS working session in '{originalDirectory}'", "OK");
                    return;
                }

                DirectoryInfo latestSession = folders.OrderByDescending(s => s.CreationTime).ElementAt(0);

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = CoreVM.Instance.GetOpenFileBrowseString();
                dlg.InitialDirectory = latestSession.FullName;

                dlg.Multiselect = true;

                if (dlg.ShowDialog() == true)
                {
                    Import(dlg.FileNames);
                }
            }
            else
            { 
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = true;
                dlg.Filter = CoreVM.Instance.GetOpenFileBrowseString();
                if (dlg.ShowDialog() == true)
                {
                    Import(dlg.FileNames);
                }
            }
        }

        /// <summary>
        /// Converts dropped or chosen files into the SQLite database. Files whose exact path is not
        /// already in ProjectDatasets trigger a question: "Yes" imports them into the project
        /// first, while "No" or result -1 records every passed file in SQLOnlyDatasets. SAS/XPT
        /// files from Files are converted in every case. CSV/TXT and RData files are converted only
        /// from datasets imported by this call, so after "No" such files are not converted.
        /// </summary>
        public async void Import(params string[] Files)
        {
            // A single project file is ignored here.
            if(Files.Length == 1 && Files[0].EndsWith(".dvproj"))
                return;

            Importing = true;

            List<string> missingFiles = new List<string>();
            List<Dataset> datasets = new List<Dataset>();

            foreach (var file in Files)
            { 
                // Known files are matched by exact Location string, so a path spelled with
                // different case counts as missing.
                if (!ProjectDatasets.Any(d => d.Location == file))
                {
                    missingFiles.Add(file);
                }
            }

            if (missingFiles.Count > 0)
            {
                // MessageDialog returns the index of the pressed button, so 0 means "Yes" and 1
                // means "No".
                int choice = MessageDialog.Show("Question", null, "Would you like to also load this dataset file in the Datasly project? This will allow to use formats in the SQL output results.", "Yes", "No");
                if (choice == 0)
                {
                    ExecutionStatus = "Importing Dataset(s) to project..";
                    IsWorking = true;

                    DataFile[] ImportedFiles = await Task.Run(() => CoreVM.Instance.ImportDataFiles(missingFiles.ToArray(), false));

                    foreach (BulkObservableCollection<Dataset> datasetlist in from d in ImportedFiles select d.Datasets)
                    {
                        foreach (Dataset ds in datasetlist)
                        {
                            datasets.Add(ds);
                        }
                    };

                    foreach (Dataset ds in datasets)
                    {
                        // The notice is shown while the project still has no datasets, checked
                        // once for every imported dataset.
                        if (MainWindowVM.Instance.TabControlVM.Project.Datasets.Count == 0)
                            AutoClosingMessageBox.Show("Datasets loaded", "Message", 500);
                        if (!ProjectDatasets.Any(d => d.Dataset == ds))
                        {
                            ProjectDataset pds = new ProjectDataset();
                            pds.Name = ds.Name;
                            // When reading ID.Location throws, the location falls back to the
                            // first passed file whose name matches the dataset name, ignoring
                            // case. For example, dataset "ADSL" matches "C:\data\adsl.sas7bdat";
                            // with no match, Location is null.
                            try
                            {
                                pds.Location = ds.ID.Location;
                            }
                            catch
                            {
                                pds.Location = Files.Where(f => Path.GetFileNameWithoutExtension(f).ToLower() == ds.Name.ToLower()).FirstOrDefault();
                            }

                            pds.Dataset = ds;
                            ProjectDatasets.Add(pds);
                        }
                    }

                    IsWorking = false;
                    ExecutionStatus = "Ready";
                }

                if (choice == 1 || choice == -1)
                {
                    foreach (var file in Files)
                        if (!SQLOnlyDatasets.Contains(file))
                            SQLOnlyDatasets.Add(file);
                }
            }

            List<string> LogLines = new List<string>();
            ExecutionStatus = "Importing Dataset(s)..";
            IsWorking = true;

            bool importfailed = false;
            
            // The SAS/XPT list comes from the raw Files array, not from datasets. The first flag
            // is false here, whereas Initialize passes true.
            string result =  await Task.Run(() => CsSQL.ConvertSASDatasetToSQLiteTable((from d in Files where Path.GetExtension(d) == ".sas7bdat" || Path.GetExtension(d) == ".xpt" select d).ToArray(), false, false, ref LogLines));
            // The null-conditional gives GetExtension a null path for datasets without an ID. That
            // returns null, so such datasets are skipped.
            foreach (Dataset dataset in datasets.Where(d => Path.GetExtension(d.ID?.Location) == ".csv" || Path.GetExtension(d.ID?.Location) == ".txt"))
            {
                System.Data.DataTable mydt = Data_Viewer.IO.IOMethods.ConvertCSVToDataTable(dataset.ID.Location, dataset.HasHeader, dataset.Delimiter);
                result = await Task.Run(() =>CsSQL.ConvertDatatableToSQLiteTable(mydt, false, false, ref LogLines));
            }

            foreach (Dataset dataset in datasets.Where(d => !string.IsNullOrEmpty(d.ID?.Location) && Path.GetExtension(d.ID.Location).ToLower() == ".rdata"))
            {
                System.Data.DataTable dt =  RDataFileIO.RDataToDataTable(dataset.ID.Location, dataset.Name.ToLower());
                if (dt != null)
                    SQLFilePath = await Task.Run(() => CsSQL.ConvertDatatableToSQLiteTable(dt, false, false, ref LogLines));
            }

            if (LogLines.Count > 0)
            {
                foreach (string LogLine in LogLines)
                {
                    if (LogLine.Contains("Error") || LogLine.Contains("Unable"))
                    {
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.ERROR });
                        importfailed = true;
                    }
                    else
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.SUCCEEDED });
                }
            }

            if (importfailed)
                ExecutionStatus = "Import failed.";
            else
                ExecutionStatus = "Import succeeded.";

            IsWorking = false;
            Importing = false;

            // Runs on the calling thread and rebuilds the table tree from SQLFilePath.
            LoadDatasetTreeView();
        }

        public ICommand OpenSQLCommand
        {
            get
            {
                return _opensqlCommand ?? (_opensqlCommand = new ExecuteCommands(param => OpenSQLFileDialog(), true));
            }
        }

        private void OpenSQLFileDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "All Supported|*.sql;*.txt|Text|*.txt|SQL|*.sql";
            if (dlg.ShowDialog() == true)
            {
                OpenFile(dlg.FileNames);
            }
        }

        /// <summary>
        /// Opens each chosen file as a new tab through OpenQuery(object). That overload does not
        /// check for duplicates, so opening a file twice gives two tabs.
        /// </summary>
        public void OpenFile(params string[] Files)
        {
            foreach (string file in Files)
            {
                OpenQuery(file);
            }
        }


        public ICommand ExecuteCommand
        {
            get
            {
                return _executeCommand ?? (_executeCommand = new ExecuteCommands(param => Execute(),true));
            }
        }

        /// <summary>
        /// Runs all of the work on a pool thread. Observable collections are changed through
        /// Dispatcher.BeginInvoke, while ExecutionStatus and IsWorking are set directly. Statements
        /// run one after another, a failure does not stop the next one, and the final status
        /// reports an error if any statement failed.
        /// </summary>
        public async void Execute()
        {
            await Task.Run(() => {
                Thread.CurrentThread.IsBackground = true;
                IsWorking = true;

                //Clear outputs
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    // Clearing is posted and not awaited. Later BeginInvoke calls from this thread
                    // queue behind it, so the new result tabs are added after the old ones are
                    // removed.
                    foreach (var outputItem in OutputTabItems.ToList())
                    {
                            OutputTabItems.Remove(outputItem);
                    }
                    OnPropertyChanged("OutputTabItems");
                });

                ExecutionStatus = "Executing query..";
                bool erroroccured = false;


                // Reads SQLQuery at this moment, which is whatever the last QueryTab change
                // published: the selected text if there was one, otherwise the whole text.
                SQLStatement[] statements = GetSQLQueries();

                foreach (SQLStatement statement in statements)

                {
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = "Executing: " + statement.Query, Type = LogMessage.MessageType.EXECUTING });
                    });

                    string Message = null;
                    // Each statement is executed here. For a successful SELECT, GetDataTable below
                    // runs the same query a second time to fetch its rows.
                    bool success = CsSQL.ExecuteSQL(SQLFilePath, statement.Query, ref Message);
                    erroroccured |= !success;
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {

                        // The log type depends on the message text, while the status and the
                        // result tab depend on the returned bool. The two can disagree.
                        if (Message.Contains("Executed successfully."))
                            Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = Message, Type = LogMessage.MessageType.SUCCEEDED });
                        else
                        {
                            Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = Message, Type = LogMessage.MessageType.ERROR });
                        }

                    });

                    // Only SELECT statements that succeeded produce a result tab, which is headed
                    // by the statement's text.
                    if (success && statement.Type == SQLStatement.StatementType.SELECT)
                    {
                        System.Data.DataTable dt = CsSQL.GetDataTable(statement.Query, SQLFilePath);
                        DatasetTabItemVM dti = GetDataset(statement.Query, dt);

                        Application.Current.Dispatcher.BeginInvoke((Action)delegate
                        { 
                            OutputTabItems.Insert(OutputTabItems.Count, dti);
                            OnPropertyChanged("OutputTabItems");
                        });
                    }
                }

                // The tree reload runs on its own thread and is not awaited, so the status may
                // already report the outcome before the table tree is refreshed.
                new Thread(new ThreadStart(() => {

                    LoadDatasetTreeView();

                })).Start();

                if (erroroccured)
                    ExecutionStatus = "Query Error.";
                else
                    ExecutionStatus = "Query Successful";

                IsWorking = false;
            });

        }

        private DatasetTabItemVM GetDatasetWithFormats(string Query, string Location)
        {
            FileInfo finfo = new FileInfo(Location);
            IO.SASFileReader sd = new IO.SASFileReader();
            Dataset set = sd.ReadDataFile(finfo, false).Datasets[0];

            foreach (Variable var in set.AllVariables())
            {
                var.UpdateApplicableFormat(CoreVM.Instance.DataManager.DataFormats);
            }

            DatasetTabItemVM item = new DatasetTabItemVM(Query, new DataGridVM(set, false));

            CommonWPF.DataCommands.FormatAllCommand.Execute(item.DataGridVM.Dataset);

            return item;
        }

        /// <summary>
        /// Wraps a query result in a derived SASDataset. One SASVariable is made per column, keyed
        /// by column name: String becomes character with length 200; Decimal, Int64 and Double
        /// become numeric with length 8 and width 19; Object becomes type NONE. Row values are then
        /// attached, and metadata is copied from the first project variable with the same name,
        /// ignoring case. Finally formats are resolved against the global DataFormats.
        /// </summary>
        private DatasetTabItemVM GetDataset(string Query, System.Data.DataTable dt)
        {
            string SQL = Query;

            Hashtable ht = new Hashtable();

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn dc = dt.Columns[i];
                SASVariable sasvariable = new SASVariable();

                if (dc.DataType.Name == "String")
                {
                    sasvariable.Name = dc.ColumnName;
                    sasvariable.Label = dc.Caption;
                    sasvariable.Length = 200;
                    sasvariable.FormatFieldLength = 200;
                    sasvariable.FormatName = "";
                    sasvariable.FormatNumberDecimals = 0;
                    sasvariable.InputFormatName = "";
                    sasvariable.InformatFieldLength = 200;
                    sasvariable.InformatNumberDecimals = 0;
                    sasvariable.Type = VariableType.CHARACTER;
                }
                else if (dc.DataType.Name == "Decimal" || dc.DataType.Name == "Int64" || dc.DataType.Name == "Double")
                {
                    sasvariable.Name = dc.ColumnName;
                    sasvariable.Label = dc.Caption;
                    sasvariable.Length = 8;
                    sasvariable.FormatFieldLength = 19;
                    sasvariable.FormatName = "";
                    sasvariable.FormatNumberDecimals = 0;
                    sasvariable.InputFormatName = "";
                    sasvariable.InformatFieldLength = 19;
                    sasvariable.InformatNumberDecimals = 0;
                    sasvariable.Type = VariableType.NUMERIC;
                }
                else if (dc.DataType.Name == "Object")
                {
                    sasvariable.Name = dc.ColumnName;
                    sasvariable.Type = VariableType.NONE;
                }
                sasvariable.Position = i;
                ht.Add(sasvariable.Name, sasvariable);
            }

            // Column captions become label, a newline and the name in brackets. For a String
            // column the caption still defaults to the name, so AGE gives "AGE\n(AGE)"; an Object
            // column has no label and gives "\n(AGE)".
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string columnname = dt.Columns[i].ColumnName;
                if (ht.ContainsKey(columnname))
                {
                    SASVariable variable = ht[columnname] as SASVariable;
                    if (variable != null)
                    {
                        dt.Columns[i].Caption = variable.Label + "\n(" + dt.Columns[i].ColumnName + ")";
                    }
                }
            }

            // k counts rows, so each VariableContent remembers the row it came from.
            int k = 0;
            foreach (DataRow dr in dt.Rows)
            {
                for (int j = 0; j < dr.ItemArray.Length; j++)
                {
                    SASVariable variable = (SASVariable)ht[dt.Columns[j].ColumnName];
                    if (variable.Values == null)
                    {
                        variable.Values = new BulkObservableCollection<VariableContent>();
                    }

                    object vcontent;
                    // Database nulls are stored as negative infinity, and the long branch below
                    // tests for that value before it reformats anything.
                    if (dr.ItemArray[j].GetType() == typeof(System.DBNull))
                    {
                        vcontent = double.NegativeInfinity;
                    }
                    else
                    {
                        vcontent = dr.ItemArray[j];
                    }

                    if (variable.FormatName == "E8601DA" && vcontent.ToString().Length == 10)
                    {
                        variable.FormatName = "E8601DT";
                    }

                    // Long values are rounded to FormatNumberDecimals places and stored as
                    // decimal. The loop builds the pattern: with 0 it stays "{0:0}" and 42 gives
                    // 42m; with 2, step 1 gives "{0:0.0}", step 2 gives "{0:0.00}", and 42 gives
                    // 42.00m. The variables built above use 0 decimals.
                    if (vcontent is long && !double.IsNegativeInfinity(Convert.ToDouble(vcontent)))
                    {
                        string f = "{0:0}";

                        for (int fdecs = 0; !(fdecs > variable.FormatNumberDecimals); fdecs++)
                        {
                            if (fdecs == 1) f = f.Replace("}", ".0}");
                            if (fdecs > 1) f = f.Replace("}", "0}");
                        }
                        // String.Format and Convert.ToDecimal both use the current culture, so the
                        // decimal separator written is the one parsed back.
                        vcontent = Convert.ToDecimal(String.Format(f, vcontent));
                    }
                    variable.Values.Add(new VariableContent(vcontent, k));
                }
                k++;
            }

            // The dataset is named after the query text and marked as derived.
            SASDataset sasdata = new SASDataset();
            sasdata.Name = Query;
            sasdata.IsDerivedDataset = true;
            sasdata.Variables = new HashedObservableCollection<Variable>();

            // Variables are added in column order, looked up by column name; ht.Count equals the
            // number of columns.
            for (int i = 0; i < ht.Count; i++)
            {
                sasdata.Variables.Add((SASVariable)ht[dt.Columns[i].ColumnName]);
            }

            // For each result variable, project datasets are searched in list order. The first one
            // that has a variable of the same name, ignoring case, supplies the metadata, and the
            // search then stops.
            for (int i = 0; i < sasdata.Variables.Count; i++)
            {
                SASVariable v = (SASVariable)sasdata.Variables[i];

                SASVariable variable = null;
                //Get format from project dataset.
                foreach (ProjectDataset primaryDataset in ProjectDatasets)
                {
                    Dataset set1 = primaryDataset.Dataset;
                    // A project variable that is not a SASVariable fails the cast, the empty catch
                    // swallows the error, and the search moves on to the next dataset.
                    if (set1.Variables.Any(vr => vr.Name.ToLower() == v.Name.ToLower()))
                        try
                        {
                            variable = (SASVariable)set1.Variables.Where(vr => vr.Name.ToLower() == v.Name.ToLower()).FirstOrDefault();

                            if (variable != null)
                            {
                                // Keep the default applicable format when the project variable has none.
                                if (variable.ApplicableFormat != null)
                                    v.ApplicableFormat = variable.ApplicableFormat;

                                v.NameHash = variable.NameHash;
                                v.DataFormat = variable.DataFormat;
                                v.FormatName = variable.FormatName;
                                v.InformatFieldLength = variable.InformatFieldLength;
                                v.InformatNumberDecimals = variable.InformatNumberDecimals;
                                v.InputFormatName = variable.InputFormatName;
                                v.Label = variable.Label;
                                v.Length = variable.Length;
                                v.InformatFieldLength = variable.InformatFieldLength;
                                v.FormatNumberDecimals = variable.FormatNumberDecimals;
                                v.FormatJustification = variable.FormatJustification;
                                v.FormatFieldLength = variable.FormatFieldLength;
                                v.Fill = variable.Fill;
                                v.Type = variable.Type;
                                v.Varnum = variable.Varnum;
                                v.ContentsFilter = variable.ContentsFilter;
                                // The name is copied too, so the result column takes the project's
                                // spelling; for example "age" becomes "AGE".
                                v.Name = variable.Name;
                                v.Rest = variable.Rest;
                                v.SuppressNotifications = variable.SuppressNotifications;

                                // After a match, decimal contents are turned into double values.
                                // Long columns rounded above are therefore stored as double when
                                // they borrow project metadata.
                                for (int k2 = 0; k2 < v.Values.Count; k2++)
                                {
                                    VariableContent content = v.Values[k2];
                                    if (content.Content.GetType().Name == "Decimal")
                                    {
                                        v.Values[k2] = new VariableContent(Convert.ToDouble(content.Content));
                                    }
                                }

                                break;
                            }

                        }
                        catch
                        {

                        };
                }

                // Formats are resolved for every variable, including those that found no project
                // match and keep their default metadata.
                v.UpdateApplicableFormat(CoreVM.Instance.DataManager.DataFormats);
            }

            return new DatasetTabItemVM(Query, new DataGridVM(sasdata, false));
        }

        /// <summary>
        /// Splits SQLQuery into typed statements. Tabs and line breaks become spaces, the text is
        /// split after each ";" (which stays with its statement), comments are removed, pieces are
        /// trimmed and empty pieces are dropped. For example, "select *\nfrom t; drop table x;"
        /// gives "select * from t;" as SELECT and "drop table x;" as DROP.
        /// </summary>
        private SQLStatement[] GetSQLQueries()
        {
            List<SQLStatement> statements = new List<SQLStatement>();

            if (string.IsNullOrEmpty(SQLQuery))
                return statements.ToArray();

            var newline = Regex.Replace(SQLQuery, @"\t|\n|\r", " ");

            // The lookbehind splits at every semicolon, including one inside a quoted string
            // literal.
            string[] queries = Regex.Split(newline, "(?<=[;])");
            queries = queries.Where(s => s != string.Empty || s != " ").ToArray();

            queries = queries.Select(t => Comments.RemoveComments(t)).ToArray();
            queries = queries.Select(t => t.Trim()).ToArray();

            foreach (string query in queries)
            {
                if (!String.IsNullOrEmpty(query))
                {
                    SQLStatement statement = new SQLStatement();
                    statement.Query = query;

                    // The type is the first space-separated word in upper case. A statement
                    // without a space keeps its whole text, unchanged in case; "VACUUM;" gives
                    // "VACUUM;", which matches no case and leaves Type at its default.
                    string type = query.Contains(" ") ? query.Substring(0, query.IndexOf(" ")).ToUpper() : query;

                    switch (type)
                    {
                        case "SELECT":
                            statement.Type = SQLStatement.StatementType.SELECT;
                            break;
                        case "CREATE":
                            statement.Type = SQLStatement.StatementType.CREATE;
                            break;
                        case "DELETE":
                            statement.Type = SQLStatement.StatementType.DELETE;
                            break;
                        case "UPDATE":
                            statement.Type = SQLStatement.StatementType.UPDATE;
                            break;
                        case "DROP":
                            statement.Type = SQLStatement.StatementType.DROP;
                            break;
                        case "INSERT":
                            statement.Type = SQLStatement.StatementType.INSERT;
                            break;
                        case "ALTER":
                            statement.Type = SQLStatement.StatementType.ALTER;
                            break;
                        case "TRUNCATE":
                            statement.Type = SQLStatement.StatementType.TRUNCATE;
                            break;
                    }

                    int fromStart = query.IndexOf("FROM ") + "FROM ".Length;
                    int fromEnd = query.LastIndexOf(";");

                    statements.Add(statement);
                }
            }

            return statements.ToArray();
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new ExecuteCommands(param => SaveToFile(), true));
            }
        }

        /// <summary>
        /// Saves the selected tab when the premium check passes. A tab without a Path goes through
        /// SaveSQLWindow, which offers the top-level query folders as libraries; the chosen path
        /// then becomes the tab's header and Path. A tab with a Path is written back in place. Both
        /// routes end with the tab marked saved and a query tree reload.
        /// </summary>
        private async void SaveToFile()
        {
            bool premiumEnabled = true;
            
            // Saving is allowed when premium has not expired or when the build is not commercial.
            // Otherwise an info dialog is shown and the method returns.
            if (MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion)
                premiumEnabled = true;
            else
                premiumEnabled = false;

            bool continueExecution = true;
            if (!premiumEnabled)
            {
                continueExecution = false;

                Application.Current.Dispatcher.Invoke(new Action(() => {
                    int choice = MessageDialog.Show("Info", null, "The free version of Datasly does not allow to save queries.",  "Learn more", "Cancel");
                    if (choice == 0)
                    {
                        // Opens the pricing page in the default browser when the first button is
                        // pressed.
                        Process.Start("https://midalia.example/datasly#pricing");
                    }
                 }));
            }

            if (!continueExecution)
                return;
            //Premium save
            if (String.IsNullOrEmpty(SelectedQueryTab.Path))
            {            
                    var libraries = new List<Library>();
                    foreach (QueryFolder folder in this.QueryFolders)
                    {
                        libraries.Add(new Library { LibraryName = folder.FolderName, LibraryPath = folder.Path });
                    }

                    // The libraries offered are the top-level folders, built from each folder's
                    // FolderName and Path.
                    SaveSQLWindow saveWindow = new SaveSQLWindow(libraries, SelectedQueryTab.Text, LocalPath);
                    saveWindow.ShowDialog();

                    // A null SavedPath means the window closed without saving, and the tab is left
                    // unchanged.
                    string SavedPath = saveWindow.ssvm.SavedPath; // Getting the path from SaveSQL.

                    if (SavedPath == null)
                        return;

                    SelectedQueryTab.Header = Path.GetFileNameWithoutExtension(SavedPath);
                    SelectedQueryTab.Path = SavedPath;
                    SelectedQueryTab.IsSaved = true;

                    OnPropertyChanged("QueryTabs");

                    // Runs only when the registry file exists. The names collected are the
                    // children of each Paths element, which are the top-level folder paths.
                    List<string> customPaths = new List<string>();
                    if (File.Exists(XMLFilePath))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(XMLFilePath);
                        XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths");
                        foreach (XmlNode pathNode in pathsNodes)
                        {
                            foreach (XmlNode childNode in pathNode)
                            {
                                customPaths.Add(childNode.Attributes["Path"].Value);
                            }
                        }

                        // Offers to register the saved file's directory when it is neither
                        // LocalPath nor already a top-level folder. Registration uses the string
                        // overload of AddQueryPath, which adds a top-level entry.
                        if (!customPaths.Contains(Path.GetDirectoryName(SavedPath)) && Path.GetDirectoryName(SavedPath) != LocalPath)
                        {

                            int res = MessageDialog.Show("Info", null, "Would you like to add this directory to the Query Explorer?", "Yes", "No");
                            if (res == 0)
                            {
                                AddQueryPath(Path.GetDirectoryName(SavedPath));
                            }
                            else if (res == 1) { }
                        }
                    }
            }
            else
            {
                // An existing file is overwritten with the tab's whole text without asking.
                File.WriteAllText(SelectedQueryTab.Path, SelectedQueryTab.Text);
                // Removes the unsaved marker, so "Query2 *" becomes "Query2".
                if (SelectedQueryTab.Header.EndsWith(" *"))
                {
                        SelectedQueryTab.Header = SelectedQueryTab.Header.Replace(" *", "");
                }
            }
            SelectedQueryTab.IsSaved = true;
            LoadQueryTreeView();
        }

        /// <summary>
        /// Returns false before any conversion has set SQLFilePath. Otherwise it reads every table
        /// of the SQLite file, records its row count and column names with their .NET type names,
        /// and replaces DataTables with the new list.
        /// </summary>
        public bool LoadDatasetTreeView()
        {
            if (SQLFilePath == null)
                return false;

            DataTables.Clear();

            DataSet dataSet = CsSQL.GetSQLiteTables(SQLFilePath);

            List<SQLTableTreeViewVM.TreeTable> ret = new List<SQLTableTreeViewVM.TreeTable>();
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                System.Data.DataTable dt = dataSet.Tables[i];
                string tablename = dt.TableName;
                SQLTableTreeViewVM.TreeTable tree = new SQLTableTreeViewVM.TreeTable(tablename);
                tree.RowCount = dt.Rows.Count;
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    DataColumn dc = dt.Columns[j];
                    string columnname = dc.ColumnName;
                    SQLTableTreeViewVM.TreeColumn column = new SQLTableTreeViewVM.TreeColumn(columnname, dc.DataType.Name);
                    tree.Columns.Add(column);
                }
                ret.Add(tree);
            }
            DataTables = ret;
            return true;
        }

        private bool LoadQueryTreeView()
        {
            // The body is only queued on the dispatcher, and the method returns true straight
            // away. Callers cannot rely on QueryFolders being rebuilt when this returns.
            Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
            {
                ExecutionStatus = "Loading queries..";
                IsWorking = true;

                QueryFolders.Clear();

                // On first use, LocalPath is created with a starter query, so the default folder
                // has a file to show.
                if (!Directory.Exists(LocalPath))
                {
                    Directory.CreateDirectory(LocalPath);
                    File.WriteAllText(Path.Combine(LocalPath, "Query.sql"), " SELECT * FROM mytable");
                }
                XmlDocument xmlDoc = new XmlDocument();

                // A missing registry is created as RootNode, then Paths, then a single Path
                // element holding LocalPath.
                if (!File.Exists(XMLFilePath))
                {
                    XmlNode rootNode = xmlDoc.CreateElement("RootNode");

                    XmlNode pathNode = xmlDoc.CreateElement("Path");
                    XmlNode pathsNode = xmlDoc.CreateElement("Paths");

                    xmlDoc.AppendChild(rootNode);
                    rootNode.AppendChild(pathsNode);
                    XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                    nsAttribute.Value = LocalPath;
                    pathNode.Attributes.Append(nsAttribute);

                    pathsNode.AppendChild(pathNode);

                    xmlDoc.Save(XMLFilePath);
                }

                ObservableCollection<QueryFolder> myQueries = new ObservableCollection<QueryFolder>();
                if (File.Exists(XMLFilePath))
                {
                    xmlDoc.Load(XMLFilePath);
                    XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");

                    // An existing registry with no top-level Path gets LocalPath added back, so
                    // there is at least one root folder.
                    if (pathsNodes.Count == 0)
                    {
                        XmlNode rootNodes = xmlDoc.SelectSingleNode("//RootNode/Paths");

                        XmlNode newNode = xmlDoc.CreateElement("Path");
                        XmlAttribute newAttribute = xmlDoc.CreateAttribute("Path");
                        newAttribute.Value = LocalPath;
                        newNode.Attributes.Append(newAttribute);
                        rootNodes.AppendChild(newNode);

                        xmlDoc.Save(XMLFilePath);
                        pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");
                    }

                    // Non-commercial builds always get the shared SQL library listed at the top
                    // level. Once it is present, libraryListed is true and this branch is skipped.
                    bool libraryListed = pathsNodes.Cast<XmlNode>().ToList().Any(p => p.Attributes["Path"].Value == MidaLiaSQLLibraryPath);
                    // The string overload of AddQueryPath appends the entry and queues a second
                    // reload. That reload finds the entry listed and does not add it again.
                    if (App.CommercialVersion == false && !libraryListed)
                    {
                        AddQueryPath(MidaLiaSQLLibraryPath);
                        xmlDoc.Load(XMLFilePath);
                        pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");
                    }

                    // SearchNode finishes synchronously, because its only awaits are its own
                    // recursive calls, so the whole tree is built here on the UI thread.
                    foreach (XmlNode pathNode in pathsNodes)
                    {
                        myQueries.Add(await SearchNode(pathNode));
                    }
                }
                QueryFolders = myQueries;

                IsWorking = false;
                ExecutionStatus = "Ready";
            }
            ));

            return true;
        }

        /// <summary>
        /// Builds one QueryFolder from a Path element. The folder name is the last segment of the
        /// path, the direct ".sql" files become Query children (exact lower-case extension, no
        /// subdirectory scan), and each child Path element becomes a subfolder through recursion.
        /// When the directory cannot be listed, the catch still adds the subfolders, so an
        /// unreadable or missing folder appears with no queries.
        /// </summary>
        static async Task<QueryFolder> SearchNode(XmlNode xmlNode)
        {
            string rootNodePath = xmlNode.Attributes["Path"].Value;
            string FolderName = Path.GetFileName(rootNodePath);
            QueryFolder folder = new QueryFolder(FolderName, rootNodePath) { IsInEditMode = false };
            try
            {
                string[] queries = Directory.GetFiles(rootNodePath);
                foreach (string file in queries)
                {
                    if (Path.GetExtension(file) == ".sql")
                        folder.Children.Add(new Query(file, EventInstance.EventAggregator) { Name = Path.GetFileName(file), IsInEditMode = false });
                }

                foreach (XmlNode pathNode in xmlNode)
                {
                    QueryFolder subfolder = await SearchNode(pathNode);
                    folder.Children.Add(subfolder);
                }
            }
            catch
            {
                foreach (XmlNode pathNode in xmlNode)
                {
                    QueryFolder subfolder = await SearchNode(pathNode);
                    folder.Children.Add(subfolder);
                }
            }
            return folder;
        }

        public ICommand RefreshDatasetsCommand
        {
            get
            {
                return _refreshdatasetscommand ?? (_refreshdatasetscommand = new ExecuteCommands(param => RefreshDatasets(), true));
            }
        }

        /// <summary>
        /// Rebuilds the entries of non-derived project datasets. Known ones are replaced with a
        /// fresh Location, and new ones are added and then converted. Entries for datasets no
        /// longer in the project are kept. Only new datasets are converted; SAS/XPT and CSV/TXT
        /// conversions pass true as the third flag here, while RData still passes false.
        /// </summary>
        public async void RefreshDatasets()
        {
            List<Dataset> newdatasets = new List<Dataset>();

            foreach (var ds in MainWindowVM.Instance.TabControlVM.Project.Datasets)
            {
                if (!ds.IsDerivedDataset)
                {
                    // Datasets are matched by reference, so a dataset object that was reloaded
                    // counts as new and is converted again.
                    var presentdataset = ProjectDatasets.Where(d => d.Dataset == ds).FirstOrDefault();
                    if (presentdataset != null)
                    {
                        ProjectDatasets.Remove(presentdataset);
                        ProjectDataset pdsss = new ProjectDataset();
                        pdsss.Name = ds.Name;
                        pdsss.Location = ds.ID.Location;
                        pdsss.Dataset = ds;
                        ProjectDatasets.Add(pdsss);
                    }
                    else
                    {
                        ProjectDataset pds = new ProjectDataset();
                        pds.Name = ds.Name;
                        pds.Location = ds.ID.Location;
                        pds.Dataset = ds;

                        ProjectDatasets.Add(pds);
                        newdatasets.Add(ds);
                    }
                }
            }

            List<string> LogLines = new List<string>();
            ExecutionStatus = "Refreshing Dataset(s)..";
            IsWorking = true;

            bool importfailed = false;

            string result = await Task.Run(() => CsSQL.ConvertSASDatasetToSQLiteTable((from d in newdatasets where !string.IsNullOrEmpty(d.ID.Location) && (Path.GetExtension(d.ID.Location) == ".sas7bdat" || Path.GetExtension(d.ID.Location) == ".xpt") select d.ID.Location).ToArray(), false, true, ref LogLines));
            foreach (Dataset dataset in newdatasets.Where(d => !string.IsNullOrEmpty(d.ID.Location) && (Path.GetExtension(d.ID.Location) == ".csv" || Path.GetExtension(d.ID.Location) == ".txt")))
            {
                System.Data.DataTable mydt = Data_Viewer.IO.IOMethods.ConvertCSVToDataTable(dataset.ID.Location, dataset.HasHeader, dataset.Delimiter);
                result = await Task.Run(() => CsSQL.ConvertDatatableToSQLiteTable(mydt, false, true, ref LogLines));
            }

            foreach (Dataset dataset in newdatasets.Where(d => !string.IsNullOrEmpty(d.ID.Location) && Path.GetExtension(d.ID.Location).ToLower() == ".rdata"))
            {
                System.Data.DataTable dt = RDataFileIO.RDataToDataTable(dataset.ID.Location, dataset.Name.ToLower());
                if (dt != null)
                    SQLFilePath = await Task.Run(() => CsSQL.ConvertDatatableToSQLiteTable(dt, false, false, ref LogLines));
            }

            if (LogLines.Count > 0)
            {
                foreach (string LogLine in LogLines)
                {
                    if (LogLine.Contains("Error") || LogLine.Contains("Unable"))
                    {
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.ERROR });
                        importfailed = true;
                    }
                    else
                        _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.SUCCEEDED });
                }
            }

            if (importfailed)
                ExecutionStatus = "Refresh failed.";
            else
                ExecutionStatus = "Refresh succeeded.";

            IsWorking = false;

            LoadDatasetTreeView();
        }

        public ICommand QueryTableCommand
        {
            get
            {
                return _querytablecommand ?? (_querytablecommand = new ExecuteCommands(param => QueryTable(param), true));
            }
        }
        /// <summary>
        /// Runs "View" or "Drop" on SelectedTable from a pool thread, quoting the table name.
        /// "View" executes the SELECT, fetches the rows again with GetDataTable and appends a
        /// result tab named after the table. "Drop" removes the matching ProjectDataset and reloads
        /// the table tree. Any other argument leaves statement null.
        /// </summary>
        public async void QueryTable(object param)
        {
            await Task.Run( () =>
            { 
                IsWorking = true;

                string statement = null;
                if ((string)param == "View")
                {
                    ExecutionStatus = "Loading " + SelectedTable.TableName;
                    statement = "SELECT * FROM " + QuoteIdentifier(SelectedTable.TableName) + ";";
                }
                else if ((string)param == "Drop")
                {
                    ExecutionStatus = "Dropping " + SelectedTable.TableName;
                    statement = "DROP TABLE " + QuoteIdentifier(SelectedTable.TableName) + ";";
                }

                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = "Executing: " + statement, Type = LogMessage.MessageType.EXECUTING });
                });

                string Message = null;
                bool result = CsSQL.ExecuteSQL(SQLFilePath, statement, ref Message);
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    if (result)
                        Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = Message, Type = LogMessage.MessageType.SUCCEEDED });
                    else
                        Log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = Message, Type = LogMessage.MessageType.ERROR });
                });


                if (result)
                {
                    if ((string)param == "View")
                    {
                        System.Data.DataTable dt = CsSQL.GetDataTable(statement, SQLFilePath);
                        DatasetTabItemVM dti = GetDataset(SelectedTable.TableName, dt);

                        Application.Current.Dispatcher.BeginInvoke((Action)delegate
                        {
                            OutputTabItems.Insert(OutputTabItems.Count, dti);
                            OnPropertyChanged("OutputTabItems");
                        });
                    }
                    else if ((string)param == "Drop")
                    {
                        // Tables that have no project entry make Where return null, and
                        // List.Remove(null) just returns false.
                        ProjectDatasets.Remove(ProjectDatasets.Where(d => d.Name.ToLower() == SelectedTable.TableName.ToLower()).FirstOrDefault());
                        LoadDatasetTreeView();
                    }
                }

                ExecutionStatus = "Ready";
                IsWorking = false;
            });
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any embedded quote, so my"tab becomes
        /// "my""tab" and null becomes "". This lets names with spaces or quotes be used as SQLite
        /// identifiers.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        public ICommand PropertiesCommand
        {
            get
            {
                return _propertiescommand ?? (_propertiescommand = new ExecuteCommands(param => OpenProperties(), true));
            }
        }


        /// <summary>
        /// Fills DatasetProperties for SelectedTable from its file and from the tree's column and
        /// row counts, then publishes it before showing the properties window. The window is
        /// constructed before the publish.
        /// </summary>
        private void OpenProperties()
        {
            TableProperties tp = new TableProperties();
            DatasetProperties props = new DatasetProperties();
            ProjectDataset pds = null;

            // The loop does not break, so when several names match the last one wins. Names are
            // compared in upper case, so "adsl" matches "ADSL".
            foreach (ProjectDataset pd in ProjectDatasets)
            {
                if (pd.Name.ToUpper() == SelectedTable.TableName.ToUpper())
                {
                    pds = pd;
                }
            }

            if (pds != null)
            {
                props.Location = pds.Location;
                props.DateCreated = File.GetCreationTime(pds.Location);
                props.DateModified = File.GetLastWriteTime(pds.Location);
            }
            else if (pds == null)
            {
                // For tables converted without a project entry, the file is found by file name
                // without its extension. With no match at all, Location stays null and the dates
                // keep their defaults.
                var path = SQLOnlyDatasets.Where(p => Path.GetFileNameWithoutExtension(p).ToLower() == SelectedTable.TableName.ToLower()).FirstOrDefault();

                if (path != null)
                {
                    props.Location = path;
                    props.DateCreated = File.GetCreationTime(path);
                    props.DateModified = File.GetLastWriteTime(path);
                }
            }

            props.Name = SelectedTable.TableName;
            props.Columns = SelectedTable.Columns.Count;
            props.Rows = SelectedTable.RowCount;

            iEventAggregator.GetEvent<PubSubEvent<DatasetProperties>>().Publish(props);

            tp.ShowDialog();
        }

        public ICommand OpenFolderCommand
        {
            get
            {
                return _openfoldercommand ?? (_openfoldercommand = new ExecuteCommands(param => OpenPath(param), true));
            }
        }

        /// <summary>
        /// Passes the folder path to Process.Start on a pool thread, which asks the shell to open
        /// it. A failure is shown in a message box with the exception text.
        /// </summary>
        private async void OpenPath(object param)
        {
            await Task.Run(() => { 
            string Path = (string)param;
            try
            {
                Process.Start(Path);
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to open folder" + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
                } );
        }

        public ICommand RemoveFolderCommand
        {
            get
            {
                return _removefoldercommand ?? (_removefoldercommand = new ExecuteCommands(param => RemoveFolder(param), true));
            }
        }
        /// <summary>
        /// Removes every Path element whose first attribute equals the path, at any depth and
        /// together with its nested entries, then queues a tree reload. The directory on disk is
        /// left as it is.
        /// </summary>
        private async void RemoveFolder(object param)
        {
            await Task.Run(() => { 
            string path = (string)param;

            XDocument doc = XDocument.Load(XMLFilePath);
            doc.Descendants("Path").Where(n => n.FirstAttribute.Value == path).Remove();
            doc.Save(XMLFilePath);

            LoadQueryTreeView();
            } );
        }

        public ICommand AddQueryCommand
        {
            get
            {
                return _addqueryrcommand ?? (_addqueryrcommand = new ExecuteCommands(param => AddQuery(param), true));
            }
        }
        /// <summary>
        /// Creates an empty file named with the next free "Query" name in SelectedQueryFolder and
        /// tries to put its tree node into rename mode.
        /// </summary>
        public void AddQuery(object param)
        {
            string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(SelectedQueryFolder.Path, "Query.sql"));

            File.WriteAllText(NewFileNameFull, "");

            string path = SelectedQueryFolder.Path;

            // LoadQueryTreeView only queues the reload, so the lookup below searches the folder
            // objects as they were before it.
            LoadQueryTreeView();
            var children = SelectedQueryFolder.Children;
            var queries = children.OfType<Query>();
            SelectedQuery = queries.Where(q => q.Path == NewFileNameFull).FirstOrDefault();

            if (SelectedQuery != null)
            {
                SelectedQuery.IsInEditMode = true;
            }
        }

        /// <summary>
        /// Adds a blank unsaved tab on the dispatcher. The name comes from the
        /// NextAvailableFilename overload that is also given the open tabs and LocalPath.
        /// </summary>
        public void AddTab(object param)
        {
            string path = (string)param;
            string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(LocalPath, "Query.sql"), QueryTabs, LocalPath);

            QueryTab queryTab = new QueryTab(EventInstance.EventAggregator) { Header = Path.GetFileNameWithoutExtension(NewFileNameFull) + " *", Text = " ", IsSaved = false, Path = null };

            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {

                QueryTabs.Add(queryTab);
                OnPropertyChanged("Queries");
            });
        }

        public ICommand OpenQueryCommand
        {
            get
            {
                return _openqueryrcommand ?? (_openqueryrcommand = new ExecuteCommands(param => OpenQuery(param), true));
            }
        }
        /// <summary>
        /// Opens a file as a saved tab. Lines are joined with Environment.NewLine, so line endings
        /// become that sequence and a final line break is dropped.
        /// </summary>
        public void OpenQuery(object param)
        {
            string path = (string)param;

            string text = String.Join(Environment.NewLine, System.IO.File.ReadAllLines(path));
            // Initializer order matters: Text is set first, which publishes the tab and sets
            // IsSaved false, and IsSaved = true comes last so the tab starts out saved.
            QueryTab queryTab = new QueryTab(EventInstance.EventAggregator) { Header = Path.GetFileNameWithoutExtension(path), Text = text, Path = path, IsSaved = true };
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {

                QueryTabs.Add(queryTab);
                OnPropertyChanged("Queries");
            });
        }

        /// <summary>
        /// Opens text as a saved tab unless a tab with the same header is already open. The header
        /// is the title with ".sql" removed, so "report.sql" gives "report".
        /// </summary>
        public void OpenQuery(String title, String text, String path)
        {
            QueryTab queryTab = new QueryTab(EventInstance.EventAggregator) { Header = title.Replace(".sql", ""), Text = text, Path = path, IsSaved = true };

            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                // The duplicate check runs on the dispatcher when the add happens, so it sees tabs
                // queued earlier.
                if (!QueryTabs.Any(q => q.Header == title.Replace(".sql", ""))) //We only want to make sure we dont open the same file twice.
                { 
                    QueryTabs.Add(queryTab);
                    OnPropertyChanged("Queries");
                }
            });
        }

        public ICommand AddQueryPathCommand
        {
            get
            {
                return _addquerypathcommand ?? (_addquerypathcommand = new ExecuteCommands(param => AddQueryPath(param), true));
            }
        }
        /// <summary>
        /// A null argument opens a folder picker. A chosen folder is a string, so the call binds to
        /// the string overload and registers it as a top-level folder. A non-null argument instead
        /// creates a new "Folder" subdirectory inside that path and nests a Path element for it
        /// under every entry with that path.
        /// </summary>
        private async void AddQueryPath(object Path)
        {
            if (Path == null)
            {
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                dlg.Title = "Choose a folder";
                dlg.IsFolderPicker = true;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                dlg.AllowNonFileSystemItems = false;
                dlg.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.EnsureFileExists = true;
                dlg.EnsurePathExists = true;
                dlg.EnsureReadOnly = false;
                dlg.EnsureValidNames = true;
                dlg.Multiselect = false;
                dlg.ShowPlacesList = true;

                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    string folder = dlg.FileName;
                    AddQueryPath(folder);
                }
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(XMLFilePath);
                XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");

                // Picks the next free "Folder" name inside the target directory.
                string NewFolderNameFull = GenerateFileName.NextAvailableFoldername(System.IO.Path.Combine(Path.ToString(), "Folder"));

                // CreateDirectoryNode searches every top-level entry and its descendants and
                // appends the new element wherever the path matches.
                foreach (XmlNode pathNode in pathsNodes)
                    CreateDirectoryNode(xmlDoc, pathNode, (string)Path, NewFolderNameFull);

                // Only top-level folders of the current tree are searched for the parent.
                SelectedQueryFolder = this.QueryFolders.Where(q => q.Path == (string)Path).FirstOrDefault();

                string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(SelectedQueryFolder.Path, "Folder"));

                var children = SelectedQueryFolder.Children;
                var QFolders = children.OfType<QueryFolder>();
                SelectedQueryFolder = QFolders.Where(q => q.Path == NewFolderNameFull).FirstOrDefault();

                if (SelectedQueryFolder != null)
                {
                    SelectedQueryFolder.IsInEditMode = true;
                }

                await Task.Run(() => LoadQueryTreeView());
            }
        }
        /// <summary>
        /// Walks the Path elements depth-first. At each element whose attribute equals the target
        /// path, it creates the directory if needed, appends a child Path element holding the
        /// directory's full name, and saves the registry.
        /// </summary>
        private void CreateDirectoryNode(XmlDocument xmlDoc, XmlNode xmlNode, string Path, string NewFolderNameFull)
        {
            XmlNode newNode = xmlDoc.CreateElement("Path");
            XmlAttribute newAttribute = xmlDoc.CreateAttribute("Path");
            if (xmlNode.Attributes["Path"].Value == Path)
            {
                DirectoryInfo myDir = new DirectoryInfo(NewFolderNameFull);
                if (!Directory.Exists(NewFolderNameFull))
                    myDir = Directory.CreateDirectory(NewFolderNameFull);

                newAttribute.Value = myDir.FullName;
                newNode.Attributes.Append(newAttribute);
                xmlNode.AppendChild(newNode);
                xmlDoc.Save(XMLFilePath);
            }
            else
            {
                foreach (XmlNode pathNode in xmlNode)
                {
                    CreateDirectoryNode(xmlDoc, pathNode, Path, NewFolderNameFull);
                }
            }
        }

        /// <summary>
        /// Registers a directory as a top-level query folder, creating the registry with just this
        /// entry when the file is missing, and then queues a tree reload.
        /// </summary>
        private void AddQueryPath(string Path)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlNode rootNode = xmlDoc.CreateElement("RootNode");
            XmlNode pathNode = xmlDoc.CreateElement("Path");
            XmlNode pathsNode = xmlDoc.CreateElement("Paths");

            if (!File.Exists(XMLFilePath))
            {
                xmlDoc.AppendChild(rootNode);
                rootNode.AppendChild(pathsNode);
                XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                nsAttribute.Value = Path;
                pathNode.Attributes.Append(nsAttribute);
                pathsNode.AppendChild(pathNode);

                xmlDoc.Save(XMLFilePath);
            }
            else if (File.Exists(XMLFilePath))
            {
                bool exists = false;

                xmlDoc.Load(XMLFilePath);
                XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");
                // The duplicate check compares against the child elements of each top-level Path,
                // that is, the first level of nested entries.
                foreach (XmlNode pathNode1 in pathsNodes)
                {
                    foreach (XmlNode childNode in pathNode1)
                    {
                        if (childNode.Attributes["Path"].Value == Path)
                        {
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    // New entries are appended directly under Paths, which makes them root
                    // folders.
                    pathNode = xmlDoc.CreateElement("Path");
                    XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                    nsAttribute.Value = Path;
                    pathNode.Attributes.Append(nsAttribute);

                    xmlDoc.DocumentElement.SelectSingleNode("//RootNode/Paths").AppendChild(pathNode);

                    xmlDoc.Save(XMLFilePath);
                }
            }
            LoadQueryTreeView();
        }

        public ICommand RenameFolderCommand
        {
            get
            {
                return _renamefoldercommand ?? (_renamefoldercommand = new ExecuteCommands(param => RenameFolder(param), true));
            }
        }
        /// <summary>
        /// Only switches the selected folder's tree node into edit mode.
        /// </summary>
        public void RenameFolder(object param)
        {
            SelectedQueryFolder.IsInEditMode = true;
        }

        public ICommand RenameQueryCommand
        {
            get
            {
                return _renamequeryrcommand ?? (_renamequeryrcommand = new ExecuteCommands(param => RenameQuery(param), true));
            }
        }
        public void RenameQuery(object param)
        {
            SelectedQuery.IsInEditMode = true;
        }

        public ICommand DeleteQueryCommand
        {
            get
            {
                return _deletequeryrcommand ?? (_deletequeryrcommand = new ExecuteCommands(param => DeleteQuery(param), true));
            }
        }
        /// <summary>
        /// Deletes the file and queues a tree reload. A path that does not exist is ignored. Tabs
        /// already showing the file stay open.
        /// </summary>
        public void DeleteQuery(object param)
        {
            string path = (string)param;
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    LoadQueryTreeView();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to delete file.\n\r" + e.Message);
                }
            }
        }

        public ICommand ViewCommand
        {
            get
            {
                return _viewcommand ?? (_viewcommand = new ExecuteCommands(param => ViewDatasly(param), true));
            }
        }

        /// <summary>
        /// Copies a result into the project and opens it in the main tab area, subject to the same
        /// premium rule as saving. "OutputWindow" uses the selected result tab and
        /// "DatasetTreeview" uses SelectedTable.
        /// </summary>
        private async void ViewDatasly(object param)
        {
            bool premiumEnabled = true;
            
            if (MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion)
                premiumEnabled = true;
            else
                premiumEnabled = false;

            bool continueExecution = true;
            if (!premiumEnabled)
            {
                continueExecution = false;

                Application.Current.Dispatcher.Invoke(new Action(() => {
                    int choice = MessageDialog.Show("Info", null, "The free version of Datasly does not allow to view your output tables in the project.", "Learn more", "Cancel");
                    if (choice == 0)
                    {
                        Process.Start("https://midalia.example/datasly#pricing");
                        continueExecution = false;
                    }
                }));
            }

            if (!continueExecution)
                return;

            string location = (string)param;

            if (location == "OutputWindow")
            {
                // The header has trailing "*" and surrounding spaces removed before it is used.
                string Header = SelectedOutputTabItem.Header.TrimEnd(new char[] { '*' });
                Header = Header.Trim(new char[] { ' ' });

                //Regex not supporting 'Table 1'
                string pattern = "^\\b[a-zA-Z0-9_]+\\b$";
                // A header made of one identifier is read as a table name, so "adsl" runs "SELECT
                // * FROM adsl". Any other header is run as SQL as it stands; result tabs from
                // Execute are headed by their query text.
                Regex rg = new Regex(pattern);

                List<string> LogLines = new List<string>();

                bool importfailed = false;

                string Query = Header;
                if(rg.IsMatch(Header))
                    Query = "SELECT * FROM " + Header;

                System.Data.DataTable dt = CsSQL.GetDataTable(Query, SQLFilePath, ref LogLines);

                if (LogLines.Count > 0)
                {
                    foreach (string LogLine in LogLines)
                    {
                        // Classification here is case-insensitive, unlike the import logs, so
                        // "error" or "unable" in any case fails the run.
                        if (LogLine.ToLower().Contains("error") || LogLine.ToLower().Contains("unable"))
                        {
                            _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.ERROR });
                            importfailed = true;
                        }
                        else
                            _log.Add(new LogMessage() { Time = DateTime.Now.ToString("T", CultureInfo.CreateSpecificCulture("es-ES")), Message = LogLine, Type = LogMessage.MessageType.SUCCEEDED });
                    }
                }

                if (importfailed)
                    ExecutionStatus = "Execution failed.";
                else
                {
                    ExecutionStatus = "Execution succeeded.";

                    DatasetTabItemVM dti = GetDataset(Header, dt);

                    // The dataset is appended to the project's datasets on the dispatcher.
                    await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        CoreVM.Instance.DataManager.Project.Datasets.Insert(CoreVM.Instance.DataManager.Project.Datasets.Count, dti.DataGridVM.Dataset);
                    });

                    // The tab is added, then looked up by dataset, selected on the dispatcher, and
                    // finally dti is removed from TabItems.
                    MainWindowVM.Instance.TabControlVM.TabItems.Add(dti);
                    var tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(t => t.DataGridVM.Dataset == dti.DataGridVM.Dataset);

                    if (tab != null)
                    {
                        await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                        {
                            MainWindowVM.Instance.SetSelectedTab(tab, $"Opening dataset {tab.DataGridVM.Dataset.Name}...");
                        });
                        MainWindowVM.Instance.TabControlVM.TabItems.Remove(dti);
                    }
                }

            }
            else if (location == "DatasetTreeview")
            {
                // This path quotes the table name, so tables with spaces can be opened here. The
                // OutputWindow path does not quote.
                System.Data.DataTable dt = CsSQL.GetDataTable("SELECT * FROM "+ QuoteIdentifier(SelectedTable.TableName), SQLFilePath);
                DatasetTabItemVM dti = GetDataset(SelectedTable.TableName, dt);

                await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    CoreVM.Instance.DataManager.Project.Datasets.Insert(CoreVM.Instance.DataManager.Project.Datasets.Count, dti.DataGridVM.Dataset);
                });

                MainWindowVM.Instance.TabControlVM.TabItems.Add(dti);

                var tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(t => t.DataGridVM.Dataset == dti.DataGridVM.Dataset);
                if (tab != null)
                {
                    await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        MainWindowVM.Instance.SetSelectedTab(tab, $"Opening dataset {tab.DataGridVM.Dataset.Name}...");
                    });
                    MainWindowVM.Instance.TabControlVM.TabItems.Remove(dti);
                }
            }
        }

        public ICommand CloseQueryCommand
        {
            get
            {
                return _closequerycommand ?? (_closequerycommand = new ExecuteCommands(param => CloseQuery(param), true));
            }
        }

        /// <summary>
        /// "All" removes tabs while more than one remains and resets the last one to a blank
        /// unsaved tab, so one tab is kept: with three tabs, two are removed and the third is
        /// reset. "AllBut" keeps only SelectedQueryTab. Unsaved text is discarded without asking,
        /// and other arguments do nothing.
        /// </summary>
        public void CloseQuery(object param)
        {
            string tab = (string)param;
            if (tab == "All")
            {
                foreach (var queryTab in QueryTabs.ToList())
                {
                    if (QueryTabs.ToList().Count > 1)
                        QueryTabs.Remove(queryTab);
                    else if (QueryTabs.Count == 1)
                    {
                        string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(LocalPath, "Query.sql"));

                        queryTab.Header = Path.GetFileNameWithoutExtension(NewFileNameFull) + " *";
                        queryTab.Text = " ";
                        queryTab.IsSaved = false;
                        queryTab.Path = null;
                    }
                }
            }
            else if (tab == "AllBut")
            {
                foreach (var queryTab in QueryTabs.ToList())
                {
                    if (queryTab == SelectedQueryTab)
                        continue;
                    else
                        QueryTabs.Remove(queryTab);
                }
            }
        }

        public ICommand CloneQueryCommand
        {
            get
            {
                return _clonequerycommand ?? (_clonequerycommand = new ExecuteCommands(param => CloneQuery(), true));
            }
        }
        /// <summary>
        /// Opens a new unsaved tab holding a copy of the selected tab's text. Path is not set, so
        /// saving it goes through the save dialog.
        /// </summary>
        private void CloneQuery()
        {
            string NewFileNameFull = GenerateFileName.NextAvailableFilename(System.IO.Path.Combine(LocalPath, "Query.sql"), QueryTabs, LocalPath);

            QueryTab queryTab = new QueryTab(EventInstance.EventAggregator) { Header = Path.GetFileNameWithoutExtension(NewFileNameFull) + " *", Text = SelectedQueryTab.Text, IsSaved = false };

            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {

                QueryTabs.Add(queryTab);
                OnPropertyChanged("Queries");
            });
        }

        public ICommand TabPanelButtonClickCommand
        {
            get
            {
                return _TabPanelButtonClickCommand ?? (_TabPanelButtonClickCommand = new ExecuteCommands(param => AddTab(param), true));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }

        /// <summary>
        /// Editor tab state. Changing Text or SelectedText publishes the tab through the
        /// aggregator, which is how the owning view model learns what to execute.
        /// </summary>
        public class QueryTab : INotifyPropertyChanged
        {
            private IEventAggregator iEventAggregator;

            string _header;
            public string Header
            {
                get => _header;
                set
                {
                    _header = value;
                    OnPropertyChanged("Header");
                }
            }
            string _path;
            public string Path
            {
                get => _path;
                set
                {
                    _path = value;
                    OnPropertyChanged("Path");
                }
            }
            bool _issaved;
            /// <summary>
            /// IsSaved is reset by the Text setter, so callers that load text must set IsSaved
            /// after Text.
            /// </summary>
            public bool IsSaved
            {
                get => _issaved;
                set
                {
                    _issaved = value;
                    OnPropertyChanged("IsSaved");
                }
            }

            string _text;
            public string Text
            {
                get => _text;
                set
                {
                    _text = value;
                    OnPropertyChanged("Text");
                    // Any text change, including loading text, marks the tab unsaved.
                    IsSaved = false;

                    // This publish feeds the subscriber in SQLExecuterVM's constructor, which
                    // copies the tab's text or selection into SQLQuery. Every tab publishes, not
                    // only the selected one, so the latest change from any tab decides what
                    // Execute reads.
                    iEventAggregator.GetEvent<PubSubEvent<QueryTab>>().Publish(this);
                }
            }

            string _selectedtext;
            /// <summary>
            /// Selection changes publish too, so executing a highlighted part runs just that part.
            /// </summary>
            public string SelectedText
            {
                get => _selectedtext;
                set
                {
                    _selectedtext = value;
                    OnPropertyChanged("SelectedText");

                    iEventAggregator.GetEvent<PubSubEvent<QueryTab>>().Publish(this);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string PropName)
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
                }
            }

            public QueryTab(IEventAggregator iEventAggregator)
            {
                this.iEventAggregator = iEventAggregator;
            }
        }

        /// <summary>
        /// Values shown by the table properties window. OpenProperties fills one instance and
        /// publishes it through the aggregator.
        /// </summary>
        public class DatasetProperties : INotifyPropertyChanged
        {

            private string _name;
            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            private DateTime _dateCreated;
            public DateTime DateCreated
            {
                get => _dateCreated;
                set
                {
                    _dateCreated = value;
                    OnPropertyChanged("DateCreated");
                }
            }

            private DateTime _dateModified;
            public DateTime DateModified
            {
                get => _dateModified;
                set
                {
                    _dateModified = value;
                    OnPropertyChanged("DateModified");
                }
            }

            private string _location;
            public string Location
            {
                get => _location;
                set
                {
                    _location = value;
                    OnPropertyChanged("Location");
                }
            }

            private int _rows;
            public int Rows
            {
                get => _rows;
                set
                {
                    _rows = value;
                    OnPropertyChanged("Rows");
                }
            }

            private int _columns;
            public int Columns
            {
                get => _columns;
                set
                {
                    _columns = value;
                    OnPropertyChanged("Columns");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string PropName)
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
                }
            }
        }

        /// <summary>
        /// Links a project dataset to the file it was loaded from. Name is matched to SQLite table
        /// names ignoring case, and Location is the file that is converted and whose dates are
        /// shown.
        /// </summary>
        public class ProjectDataset
        {
            public string Name { get; set; }
            public string Location { get; set; }

            public Dataset Dataset { get; set; }
        }
    }
}
