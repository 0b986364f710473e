/*
 * Acts as the application-wide hub that loads data files and projects into the shared DataManager,
 * saves and exports them, and keeps the recently opened lists. The private constructor registers
 * the file readers, writers and format reader, and hooks DataManager and Worker events so that
 * command states and notifications follow their changes. Imports take a list of paths and either
 * open a project or run each file as a Work item on the Worker. Each item picks a reader by
 * extension, reads a DataFile and hands it to OpenDataFile, which puts its datasets into the
 * visible or hidden project lists. Any formats.* files in the same folders are then imported,
 * formats are refreshed, date formats are applied, and DatafilesImported is raised. Dialogs, tab
 * lookups and project-list changes made from work bodies are routed through the WPF Dispatcher.
 */
using Common;
using Common.SQL;
using Common.Workers;
using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.Views.Messages;
using Data_Viewer.Commands;
using Data_Viewer.IO;
using Data_Viewer.ViewModels.Panels;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.Formats.Readers;
using DataModel.Extensions;
using SQLProcessing;
using SQLProcessing.Expressions;
using Expression = SQLProcessing.Expressions.Expression;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Utilities.Collections;

namespace Data_Viewer.ViewModels.Core
{
    public class CoreVM : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Caps for the three recently opened lists. AddToRecentlyOpened drops the last entry
        /// whenever an insert pushes a list above its cap.
        /// </summary>
        public const int MAX_RECENTLY_OPENED_DATAFILES = 3;
        public const int MAX_RECENTLY_OPENED_PROJECTS = 6;
        public const int MAX_RECENTLY_OPENED_FOLDERS = 3;
        /// <summary>
        /// Once Project.Datasets holds this many datasets, OpenDataFile and ReplaceDataFile put any
        /// further datasets into Project.HiddenDatasets. The hidden-dataset notification in the
        /// synchronous import counts against the same limit.
        /// </summary>
        public const int VISIBLE_DATASETS_IMPORT_LIMIT = 10;

        /// <summary>
        /// Agreement text passed to TermsOfService.Show before the OLE DB provider download. The
        /// download starts only when that dialog returns true.
        /// </summary>
        private const string SAS_PROVIDERS_LICENSE =
            "SAS Institute Inc.\n\nLicense Agreement for Corrective Code or Additional Functionality\n\n" +
            "PLEASE CAREFULLY READ THE TERMS AND CONDITIONS OF THIS LICENSE AGREEMENT(\"AGREEMENT\").BY ACCEPTING THIS AGREEMENT AND / OR USING THE CODE, AS DEFINED BELOW, YOU, ON BEHALF OF CUSTOMER, AS DEFINED BELOW, ARE AGREEING TO THESE TERMS AND SAS, AS DEFINED BELOW, WILL AUTHORIZE YOU TO DOWNLOAD THE CODE.YOU REPRESENT AND WARRANT THAT YOU HAVE FULL AUTHORITY TO BIND CUSTOMER TO THIS AGREEMENT.IF YOU DO NOT AGREE TO ALL OF THE TERMS OF THIS AGREEMENT, DO NOT ACCEPT THIS AGREEMENT OR ATTEMPT TO DOWNLOAD THE CODE.\n\n" +
            "You are downloading software code(\"Code\") which will become part of a software product(\"Software\") that is currently licensed from SAS Institute Inc.or one of its subsidiaries(\"SAS\") under a separate software license agreement(\"Software License Agreement\").The legal entity that entered into the Software License Agreement with SAS is defined as \"Customer.\" The Code is designed either to correct an error in the Software or to add functionality to the Software.The Code is governed by the Software License Agreement and this Agreement.If you are not an authorized user under the Software License Agreement, you may not download the Code.\n\n" +
            "In addition to the terms of the Software License Agreement, the following terms apply to the Code:\n\n" +
            "EXPORT / IMPORT RESTRICTIONS.SAS hereby notifies Customer that the Code is of United States of America(\"United States\") origin and United States export laws and regulations apply to the Code. Both SAS and Customer agree to comply with these and other applicable export and import laws and regulations. Customer's compliance obligations include ensuring (a) that there is no access, download, export, re-export, import, or distribution of the Code or any underlying information, technology or data except in full compliance with all laws and regulations of the United States and in full compliance with any other applicable laws and regulations; and (b) compliance with restrictions of countries other than the United States related to exports and imports. United States export classification information for Software can be found at SAS' Export Compliance website located at http://support.sas.com/adminservices/export.html. By accepting the Agreement and using and/or, if authorized, downloading the Code, Customer agrees to the foregoing and represents and warrants that (i) neither Customer nor any User, as defined in the Software License Agreement, is a party to whom the United States prohibits access to the Code; (ii) neither Customer nor any User is located in, under control of, or a national or resident of any country to which export of the Code is restricted by laws of the United States or other applicable laws and regulations, including E:1 countries (currently Cuba, Iran, North Korea, Syria, and Sudan); (iii) neither Customer nor any User will use the Code in activities directly or indirectly related to the proliferation of weapons of mass destruction; (iv) neither Customer nor any User will share access to the Code with a party identified in this paragraph; and (v) neither Customer nor any User shall further export the Code without a license or other authorization from the United States.\n\n" +
            "Source code from which the Code object code is derived (\"Source Code\") is not being provided and is a SAS trade secret to which access is not authorized. Customer may not reverse assemble, reverse engineer, or decompile the Code or otherwise attempt to recreate the Source Code, except to the extent applicable laws specifically prohibit such restriction.\n\n" +
            "Upon termination of the license to use the Software, Customer agrees to delete and destroy the Code and certify to SAS that the Code has been deleted and destroyed.\n\n" +
            "SAS' LICENSORS DISCLAIM ALL WARRANTIES, EXPRESS OR IMPLIED, INCLUDING WITHOUT LIMITATION ANY IMPLIED WARRANTIES OF MERCHANTABILITY OR FITNESS FOR A PARTICULAR PURPOSE, OR ARISING AS A RESULT OF CUSTOM OR USAGE IN THE TRADE OR BY COURSE OF DEALING. SAS' LICENSORS PROVIDE THEIR SOFTWARE \"AS IS.\"\n\n" +
            "SAS' licensors shall not be liable to you or Customer for any general, special, direct, indirect, consequential, incidental or other damages arising out of or related to the Software or Code.\n\n" +
            "Customer agrees not to release the results of any benchmarking you perform on the Code or the Software.\n\n" +
            "SAS and all other SAS Institute Inc.product or service names are registered trademarks or trademarks of SAS Institute Inc. in the USA and other countries. ® indicates USA registration.Other brand and product names are trademarks of their respective companies.";
        #endregion

        #region Fields
        /// <summary>
        /// Subset expression stored by the two-argument ImportFiles and read by
        /// ImportDataFilesAsync, which parses it into a filter on each imported file's first
        /// dataset. Nothing in this class resets it, so later asynchronous imports through this
        /// instance apply it too, with variable-name casing adjusted from earlier runs.
        /// </summary>
        private string DataSubset;
        /// <summary>
        /// Backing field for the lazily created singleton returned by Instance.
        /// </summary>
        private static CoreVM _instance;
        #endregion

        #region Events
        /// <summary>
        /// Raised on the UI thread with the DataFile objects opened by an import. The synchronous
        /// path raises it once per non-format batch. The asynchronous path raises it from each
        /// file's ApplyFormats callback with every file opened so far in that call.
        /// </summary>
        public event Action<DataFile[]> DatafilesImported;
        #endregion

        #region Properties
        /// <summary>
        /// Most recently used entry first. The entries are the DataFile objects from imports,
        /// matched by Location.
        /// </summary>
        public ObservableCollection<DataFile> RecentlyOpenedDataFiles { get; protected set; }
        /// <summary>
        /// Project entries matched by Location. A repeat open renames and moves the existing entry
        /// rather than adding the new object.
        /// </summary>
        public ObservableCollection<Project> RecentlyOpenedProjects { get; protected set; }
        /// <summary>
        /// Folders of opened data files, matched by FullName, at most MAX_RECENTLY_OPENED_FOLDERS
        /// entries.
        /// </summary>
        public ObservableCollection<DirectoryInfo> RecentlyOpenedFolders { get; protected set; }

        /// <summary>
        /// Reader options copied onto the chosen reader at import only when set: a non-default
        /// character, or true. A value written earlier stays on that shared reader instance,
        /// because false or the default character is never written back.
        /// </summary>
        public char Delimiter { get; set; }
        public bool HasHeader { get; set; }
        public bool AllData { get; set; }

        /// <summary>
        /// Taken from DataManager.Default and shared with DataCommands in the constructor, so
        /// commands and this class act on one project.
        /// </summary>
        public DataManager DataManager { get; private set; }
        /// <summary>
        /// Runs every load, reload, save and export as a Work item. Its Status changes drive the
        /// CanExecute refresh in Worker_PropertyChanged.
        /// </summary>
        public Worker Worker { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Created on first access. Every use inside this class also goes through Instance, so the
        /// reader registration in the constructor happens once per instance.
        /// </summary>
        public static CoreVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CoreVM();
                }

                return _instance;
            }
        }
        /// <summary>
        /// Readers are tried in the order they are added, because imports use FirstOrDefault over
        /// CanReadFile. If two readers accept one extension, the earlier one wins. CSVFileIO and
        /// ExcelFileIO are registered as readers and, as separate instances, as writers. The writer
        /// order is also the order of the save dialog's filter list.
        /// </summary>
        private CoreVM()
        {
            DataManager = DataModel.Data.DataManagement.DataManager.Default;
            // Static data commands read this property, so it must be set before any of them
            // execute.
            DataCommands.DataManager = DataManager;
            DataManager.FormatReaders.Add(new SASFormatReader());
            DataManager.FileReaders.Add(new XPTFileIO());
            DataManager.FileReaders.Add(new SASFileReader());
            DataManager.FileReaders.Add(new ExcelFileIO());
            DataManager.FileReaders.Add(new CSVFileIO());
            DataManager.FileReaders.Add(new TextFileIO());
            DataManager.FileReaders.Add(new RDataFileIO());

            DataManager.FileWriters.Add(new CSVFileIO());
            DataManager.FileWriters.Add(new ExcelFileIO());

            // Subscribed before any import runs, so the first grouping or move action already gets
            // its notifications.
            DataManager.PreExecute += DataManager_PreExecute;
            DataManager.Executed += DataManager_Executed;

            Worker = new Worker();

            DataManager.PropertyChanged += DataManager_PropertyChanged;
            Worker.PropertyChanged += Worker_PropertyChanged;

            // The recent-file collections are null until this call, so it must stay the last step
            // before Instance returns.
            Initialize();
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// A Status change can change whether file, save, filter, grouping, comment and colour
        /// commands may run, so each is asked to re-query CanExecute. The refresh is posted with
        /// BeginInvoke, so it runs on the UI thread after this handler returns, whichever thread
        /// the Worker raised the event on.
        /// </summary>
        private void Worker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status"))
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StaticCommands.OpenFileCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.OpenFileFromSASLibraryCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.SaveCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.SaveAsCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.NewProjectCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.FilterCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.AutoGroupCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.UngroupAllCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.AddColumnCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.ClearAllFiltersCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.NewCellCommentCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.NewColumnCommentCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.DefaultColorCellCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.ChangeColorCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.ToggleIsHighlightCommand.RaiseCanExecuteChanged(sender, e);
                    StaticCommands.ClearColorCommand.RaiseCanExecuteChanged(sender, e);
                }));
            }
        }

        /// <summary>
        /// A DataFormats change refreshes the format-all and unformat-all commands through a
        /// blocking Invoke. A Project change only refreshes SaveCommand, directly on the raising
        /// thread. Other property names are ignored.
        /// </summary>
        private void DataManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DataFormats":
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        DataCommands.FormatAllCommand.RaiseCanExecuteChanged(sender, e);
                        DataCommands.UnformatAllCommand.RaiseCanExecuteChanged(sender, e);
                    });

                    break;

                case "Project":
                    StaticCommands.SaveCommand.RaiseCanExecuteChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Runs before an action executes. For a GroupVariableIndexAction on a variable that has a
        /// sort description in its dataset, a notification is shown. Other action types pass
        /// through unchanged.
        /// </summary>
        private void DataManager_PreExecute(object Sender, DataActionExecuteArgs Args)
        {
            GroupVariableIndexAction groupAction = Args.Action as GroupVariableIndexAction;
            if (groupAction != null)
            {
                if (groupAction.Dataset.SortDescriptions[groupAction.Variable] != null)
                    MainWindowVM.Instance.ShowNotification(new Notifications.Notification("Sort description of variable has been cleared"));
            }
        }

        /// <summary>
        /// A lone VariableMoveAction notifies only when it is also the source of the execution and
        /// reports FiltersCleared. For a MultiDataAction, one notification covers any inner move
        /// that cleared filters, and Args.Handled is set. A batch whose moves cleared nothing
        /// leaves Handled untouched.
        /// </summary>
        private void DataManager_Executed(object Sender, DataActionExecuteArgs Args)
        {
            VariableMoveAction moveAction = Args.Action as VariableMoveAction;
            if (moveAction != null)
            {
                if (Args.Action == Args.Source && moveAction.FiltersCleared)
                {
                    MainWindowVM.Instance.ShowNotification(new Notifications.Notification("One or more filters have been cleared"));
                }
            }
            else if (Args.Action is MultiDataAction)
            {
                MultiDataAction multiAction = Args.Action as MultiDataAction;
                if (multiAction.ActionsList.OfType<VariableMoveAction>().Any(x => x.FiltersCleared))
                {
                    MainWindowVM.Instance.ShowNotification(new Notifications.Notification("One or more filters have been cleared"));
                    Args.Handled = true;
                }
            }
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            RecentlyOpenedDataFiles = new ObservableCollection<DataFile>();
            RecentlyOpenedProjects = new ObservableCollection<Project>();
            RecentlyOpenedFolders = new ObservableCollection<DirectoryInfo>();
        }

        #region File Management
        /// <summary>
        /// A single path that ends in ".dvproj" (EndsWith is case- and culture-sensitive here)
        /// opens as a project. Any other input goes to the asynchronous data import, including
        /// several .dvproj paths or an empty array, which that import ignores.
        /// </summary>
        public void ImportFiles(params string[] Files)
        {
            if (Files.Length == 1 && Files[0].EndsWith(".dvproj"))
            {
                Instance.ImportProject(Files[0]);
            }
            else
                ImportDataFiles(Files);
        }
        /// <summary>
        /// Same dispatch as the params overload. The subset is stored only on the data-file path
        /// and is read later by the asynchronous import. The project path ignores the subset.
        /// </summary>
        public void ImportFiles(string[] Files, string DataSubset)
        {
            if (Files.Length == 1 && Files[0].EndsWith(".dvproj"))
            {
                Instance.ImportProject(Files[0]);
            }
            else
            {
                ImportDataFiles(Files);
                this.DataSubset = DataSubset;
            }
        }
        /// <summary>
        /// Default entry point for data files: not format files, and asynchronous.
        /// </summary>
        public void ImportDataFiles(string[] Files)
        {
            ImportDataFiles(Files, false, true);
        }
        /// <summary>
        /// An empty array returns at once. With IsAsync, the import runs inside a started task that
        /// is not awaited, so this call returns before any file is read, and exceptions stay inside
        /// that task. Otherwise the synchronous overload runs and its result is discarded.
        /// </summary>
        public void ImportDataFiles(string[] Files, bool FormatFiles, bool IsAsync)
        {
            if (Files.Length == 0) return;

            if (IsAsync)
            {
                Task.Factory.StartNew(async () =>
                {
                    await ImportDataFilesAsync(Files, FormatFiles);
                }
                );
            }
            else
            {
                ImportDataFiles(Files, FormatFiles);
            }
        }

        /// <summary>
        /// Loads each path as a blocking Worker job, then opens all results in one
        /// Dispatcher.Invoke and returns them. The returned array can include a file with no
        /// datasets. With FormatFiles, reading stops after the first file that loads, and no format
        /// sweep or event follows.
        /// </summary>
        public DataFile[] ImportDataFiles(string[] Files, bool FormatFiles)
        {
            List<DataFile> openedDataFiles = new List<DataFile>();

            for (int i = 0; i < Files.Length; i++)
            {
                // Built outside the work body, so the extension used for reader lookup and the
                // name assigned later both come from this path.
                FileInfo fileInfo = new FileInfo(Files[i]);

                Work work = new Work(string.Format("Loading {0}", Files[i]), WorkStatus.Foreground, () =>
                {
                    // The first registered reader whose CanReadFile accepts the extension is used.
                    // The extension keeps the path's casing and includes the leading dot.
                    DataFileIO reader = DataManager.FileReaders.FirstOrDefault(r => r.CanReadFile(fileInfo.Extension));
                    if (reader == null)
                    {
                        // When sweeping formats.* candidates, an unsupported extension is skipped
                        // without a dialog. The work still returns false, so the loop tries the
                        // next candidate.
                        if (!FormatFiles)
                        {
                            // The index is copied for the posted message, as in the catch below.
                            int ind = i;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nFormat is not supported.", Files[ind]), "OK");
                            }));
                        }

                        return false;
                    }
                    if (reader != null)
                    {
                        if (Delimiter != default(char)) reader.Delimiter = Delimiter;
                        if (HasHeader) reader.HasHeader = true;
                        if (AllData) reader.AllData = true;
                    }

                    try
                    {
                        DataFile file = null;
                        // The stream is closed before Name is set. Location keeps the path exactly
                        // as passed in, which later forms each dataset's ID in OpenDataFile.
                        using (FileStream f = File.OpenRead(Files[i]))
                        {
                            file = reader.ReadDataFile(f, false);
                            file.Location = Files[i];
                        }

                        file.Name = fileInfo.Name;

                        // Flags every dataset of a format file. OpenDataFile then skips a format
                        // dataset whose ID already exists, and it refreshes formats instead of
                        // per-variable matching.
                        if (FormatFiles)
                        {
                            foreach (Dataset ds in file.Datasets)
                            {
                                ds.IsFormats = true;
                            }
                        }

                        // A file whose Datasets is null is dropped and reported as not loaded.
                        if(file != null)
                        {
                            if (file.Datasets != null)
                                openedDataFiles.Add(file);
                            else
                                return false;
                        }
                        else
                            return false;
                        // A file with zero datasets is already in openedDataFiles, but the work
                        // returns false. In format mode the loop then tries the next candidate
                        // instead of stopping.
                        if (file.Datasets.Count() == 0)
                        {
                            int ind = i;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("No datasets were found in '{0}'", Files[ind]), "OK");
                            }));
                            return false;
                        }

                        return true;
                    }
                    catch (IOException exc)
                    {
                        // This exact message text marks the missing OLE DB provider. The prompt is
                        // posted and not awaited, so the work returns false before the user
                        // answers. Choosing the first option, then agreeing to the terms, starts
                        // the provider download.
                        if (exc.Message == "Unable to open OleDbConnection")
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                string[] options = new[] { "Continue", "Close" };
                                int opt = MessageDialog.Show("Opening SAS Data", null, "In order to open .sas7bdat files with Datasly, we will need to install the free SAS component 'SAS Providers for OLE DB'.\n\nIf you press 'Continue', the installer will automatically be downloaded and installed. You will need to re-open Datasly after installation is complete.", options);
                                if (opt == 0)
                                {
                                    bool agreed = TermsOfService.Show("SAS Providers for OLE DB Terms of Use", SAS_PROVIDERS_LICENSE);
                                    if (agreed)
                                    {
                                        Downloads.SASProvidersForOLEDB d = new Downloads.SASProvidersForOLEDB();
                                        d.Download();
                                    }
                                }
                            }));
                        }
                        else
                        {
                            int ind = i;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nMake sure that the file is not already in use and that the format is valid.", Files[ind]), "OK");
                            }));
                        }

                        return false;
                    }
                });

                Worker.DoWork(work, out object fileLoaded);
                // For format files the loop stops after the first one that loads, so at most one
                // formats file is opened per call. fileLoaded holds the bool returned by the work.
                if (FormatFiles && (bool)fileLoaded)
                {
                    break;
                }
            }

            // Invoke blocks until opening, the format sweep and the event are finished, so the
            // returned array matches what the project now holds.
            Application.Current.Dispatcher.Invoke(() =>
            {
                int hiddenDsRecords = 0;
                foreach (DataFile file in openedDataFiles)
                {
                    // The count is taken before this file is opened, so earlier files in the batch
                    // already count as visible. With 7 visible datasets and a 5-dataset file, the
                    // count is 5 - max(0, 10 - 7) = 2, and OpenDataFile hides exactly the last
                    // two.
                    hiddenDsRecords += file.Datasets.Count - Math.Max(0, VISIBLE_DATASETS_IMPORT_LIMIT - DataManager.Project.Datasets.Count);
                    // Format files open hidden. UpdateFormats is false because formats are
                    // refreshed once for the whole batch further down.
                    OpenDataFile(file, !FormatFiles, false);
                }

                if (hiddenDsRecords > 0)
                {
                    MainWindowVM.Instance.ShowNotification(new Notifications.Notification(string.Format("{0} datasets were hidden", hiddenDsRecords)));
                }

                if (!FormatFiles)
                {
                    // Collects every formats.* file, except .dvproj, from the existing folders of
                    // the imported paths. If the user already imported formats.xpt, it is read
                    // again here as a format file. OpenDataFile then skips it, because a format
                    // dataset with an existing ID is never added twice.
                    string[] formatFiles = Files.Select(f => new FileInfo(f)).Select(f => f.Directory)
                    .Distinct().Where(d => d.Exists).Select(d => d.GetFiles("formats.*")).SelectMany(f => f)
                    .Where(f => !f.Extension.ToLower().Equals(".dvproj")).Select(f => f.FullName).ToArray();
                    if (formatFiles.Length > 0)
                    {
                        // Synchronous, so the format datasets are in the project before the
                        // RefreshDataFormats below. A single refresh then covers both the data and
                        // the format files.
                        ImportDataFiles(formatFiles, true, false);
                    }

                    DataManager.RefreshDataFormats();
                    // Only variables whose applicable format is a SASDateTimeFormat get it
                    // assigned as their DataFormat. Other matched formats stay unapplied until the
                    // user applies them.
                    if (Properties.Settings.Default.ApplyDateFormatsByDefault)
                    {
                        foreach (Dataset ds in openedDataFiles.SelectMany(df => df.Datasets))
                        {
                            foreach (Variable v in ds.AllVariables())
                            {
                                if (v.ApplicableFormat is DataModel.Data.Formats.SASFormats.Defaults.SASDateTimeFormat)
                                {
                                    v.DataFormat = v.ApplicableFormat;
                                }
                            }
                        }
                    }
                    if (DatafilesImported != null)
                    {
                        DatafilesImported(openedDataFiles.ToArray());
                    }
                }
                else if (openedDataFiles.Count == 0)
                {
                    // Reached only in format mode when no candidate loaded. A .sas7bcat among the
                    // candidates (case-sensitive extension test) sets the message bar. Its More
                    // info command opens the conversion help for that folder.
                    FileInfo sas7bcatFile = Files.Select(s => new FileInfo(s)).FirstOrDefault(f => f.Extension.Equals(".sas7bcat"));
                    if (sas7bcatFile != null)
                    {
                        MainWindowVM.Instance.MessageBar.Text = "Formats stored in the SAS format catalog could not be loaded";
                        MainWindowVM.Instance.MessageBar.MoreInfoCommand = new DelegateCommand<object>(Param =>
                        {
                            Sas7bcatConversionInfo w = new Views.Windows.Sas7bcatConversionInfo(sas7bcatFile.DirectoryName);
                            w.ShowDialog();
                        });
                    }
                }
            });

            return openedDataFiles.ToArray();
        }

        /// <summary>
        /// Reads each file as its own awaited Worker job, so files load one after another. Each
        /// file is opened on the UI thread once its first part is read. With DynamicDataLoading,
        /// the rest of the rows then arrive in chunks while the datasets show IsLoading.
        /// </summary>
        public async Task ImportDataFilesAsync(string[] Files, bool FormatFiles)
        {
            List<DataFile> openedDataFiles = new List<DataFile>();

            // Read once per call, so a settings change during a batch does not affect files
            // already queued.
            bool LoadPartial = Properties.Settings.Default.DynamicDataLoading;

            for (int i = 0; i < Files.Length; i++)
            {
                Work work = new Work(string.Format("Loading {0}", Files[i]), WorkStatus.Foreground, () =>
                {
                    int hiddenDatasets = 0;

                    FileInfo fileInfo = new FileInfo(Files[i]);
                    DataFileIO reader = DataManager.FileReaders.FirstOrDefault(r => r.CanReadFile(fileInfo.Extension));
                    if (reader == null)
                    {
                        if (!FormatFiles)
                        {
                            // The index is copied for the posted message, as in the catch below.
                            int ind = i;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nFormat is not supported.", Files[ind]), "OK");
                            }));
                        }

                        return;
                    }
                    if (reader != null)
                    {
                        if (Delimiter != default(char)) reader.Delimiter = Delimiter;
                        if (HasHeader) reader.HasHeader = true;
                        if (AllData) reader.AllData = true;
                    }

                    try
                    {
                        DataFile file = null;
                        long rowCount = 0;
                        Tuple<RDotNet.DataFrame, RDotNet.CharacterMatrix> names = null;
                        using (FileStream f = File.OpenRead(Files[i]))
                        {
                            // The reader's Name picks the overload. XPT also returns a row
                            // position that each later chunk read continues from. RData returns a
                            // pair of R objects that the chunk reads need again. Other readers
                            // return only the file.
                            if (reader.Name == "XPT")
                            {
                                file = reader.ReadDataFile(f, out rowCount, LoadPartial);
                            }
                            else if (reader.Name == "RData")
                            {
                                file = reader.ReadDataFile(f, out names, LoadPartial);
                            }
                            else
                                file = reader.ReadDataFile(f, LoadPartial);

                            // Datasets are flagged as loading before OpenDataFile shows them, and
                            // the flag is cleared only after every chunk has been read.
                            if (file.Datasets != null && file.Datasets.Count > 0)
                                file.Datasets.ToList().ForEach(d =>
                                {
                                    d.IsLoading = true;
                                });

                            file.Location = Files[i];
                        }

                        file.Name = fileInfo.Name;

                        if (FormatFiles)
                        {
                            foreach (Dataset ds in file.Datasets)
                            {
                                ds.IsFormats = true;
                            }
                        }

                        if (file != null)
                        {
                            if (file.Datasets != null)
                                openedDataFiles.Add(file);
                            else
                                return;
                        }
                        else
                            return;
                        // Unlike the synchronous loader, a file without datasets is reported here
                        // but is still opened and processed below.
                        if (file.Datasets.Count() == 0)
                        {
                            int ind = i;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("No datasets were found in '{0}'", Files[ind]), "OK");
                            }));
                        }

                        hiddenDatasets += file.Datasets.Count - Math.Max(0, VISIBLE_DATASETS_IMPORT_LIMIT - this.DataManager.Project.Datasets.Count);
                        // Opening happens per file, right after the first read, so the grid can
                        // show the first rows while later chunks load.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.OpenDataFile(file, !FormatFiles, false);
                        });

                        // Only the work for the last path runs the format sweep. It runs
                        // synchronously inside that work, so formats follow every data file in the
                        // call. The else branch sees this call's own list, which is empty only in
                        // format mode when nothing loaded.
                        if (i == Files.Length - 1)
                        {
                            if (!FormatFiles)
                            {
                                string[] formatFiles = Files.Select(f => new FileInfo(f)).Select(f => f.Directory)
                                .Distinct().Where(d => d.Exists).Select(d => d.GetFiles("formats.*")).SelectMany(f => f)
                                .Where(f => !f.Extension.ToLower().Equals(".dvproj")).Select(f => f.FullName).ToArray();
                                if (formatFiles.Length > 0)
                                {
                                    this.ImportDataFiles(formatFiles, true, false);
                                }
                            }
                            else if (openedDataFiles.Count == 0)
                            {
                                FileInfo sas7bcatFile = Files.Select(s => new FileInfo(s)).FirstOrDefault(f => f.Extension.Equals(".sas7bcat"));
                                if (sas7bcatFile != null)
                                {
                                    MainWindowVM.Instance.MessageBar.Text = "Formats stored in the SAS format catalog could not be loaded";
                                    MainWindowVM.Instance.MessageBar.MoreInfoCommand = new DelegateCommand<object>(Param =>
                                    {
                                        Sas7bcatConversionInfo w = new Views.Windows.Sas7bcatConversionInfo(sas7bcatFile.DirectoryName);
                                        w.ShowDialog();
                                    });
                                }
                            }
                        }

                        if (LoadPartial)
                        {
                            if (reader.Name == "CSV")
                            {
                                // GetFileData splits the CSV into tables. The first table is
                                // skipped, and each later one is appended to the file just opened.
                                // After each table, the grid of the tab whose dataset name matches
                                // the first dataset, ignoring case, is refreshed.
                                var dataTables = CSVFileIO.GetFileData(Files[i], reader.Delimiter);
                                long count = 0;
                                foreach (DataTable table in dataTables)
                                {
                                    if (count != 0)
                                    {
                                        reader.ReadRemainingDataFile(openedDataFiles[openedDataFiles.Count - 1], table);
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            Dataset openedDataset = openedDataFiles[openedDataFiles.Count-1].Datasets.FirstOrDefault(da => da.Name.ToLower() == file.Datasets[0].Name.ToLower());
                                            DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(t => t.DataGridVM.Dataset.Name.ToLower() == openedDataset.Name.ToLower());
                                            if (tab != null)
                                            {
                                                if (tab.DataGridVM.View != null)
                                                {
                                                    tab.DataGridVM.View.Refresh();
                                                }
                                            }
                                        });
                                    }
                                    count++;
                                }
                            }

                            // Each dataset is extended from row 10,001 in 10,000-row reads after
                            // the initial read, with the tab's view refreshed after every chunk.
                            if (reader.Name == "SAS" || reader.Name == "XPT" || reader.Name == "RData")
                            {

                                for (int d = 0; d < file.Datasets.Count; d++)
                                {
                                    Dataset dataset = file.Datasets[d];
                                    long start = 10001;
                                    int observations = 0;
                                    // The loop keeps reading while the last chunk came back full,
                                    // that is while the count reaches the row before the next
                                    // start (an empty dataset, or one of exactly 20,000 rows, ends
                                    // the loop instead of reading for ever). For 25,300 rows: 10,000 are loaded
                                    // with the file, the chunk at 10,001 brings the total to
                                    // 20,000 (keep going), and the chunk at 20,001 brings it to
                                    // 25,300, so the loop stops.
                                    do
                                    {
                                        if (reader.Name == "XPT")
                                        {
                                            using (FileStream f = File.OpenRead(Files[i]))
                                            {
                                                long add;
                                                // XPT reopens the file for every chunk and passes
                                                // the position from the previous read. The position
                                                // returned in add replaces it for the next chunk.
                                                reader.ReadRemainingDataFile(openedDataFiles[openedDataFiles.Count - 1], f, rowCount, out add, dataset.Name, 10000);
                                                rowCount = add;
                                            }
                                        }
                                        else if (reader.Name == "RData")
                                        {
                                            // RData chunk reads reuse the two R objects returned
                                            // by the first read, with the start row narrowed to
                                            // int.
                                            reader.ReadRemainingDataFile(openedDataFiles[openedDataFiles.Count - 1], dataset.Name, names.Item1, names.Item2, (int)start, 10000);
                                        }
                                        else
                                            reader.ReadRemainingDataFile(openedDataFiles[openedDataFiles.Count - 1], (int)start, 10000);
                                        observations = dataset.Observations;
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            Dataset openedDataset = openedDataFiles[openedDataFiles.Count - 1].Datasets.FirstOrDefault(da => da.Name.ToLower() == dataset.Name.ToLower());
                                            DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(t => t.DataGridVM.Dataset.Name.ToLower() == openedDataset.Name.ToLower());
                                            if (tab != null)
                                            {
                                                if (tab.DataGridVM.View != null)
                                                {
                                                    tab.DataGridVM.View.Refresh();
                                                }
                                            }
                                        });
                                        start += 10000;
                                    } while (observations == start - 1);
                                }
                            }
                        }

                        // Cleared even when no partial loading ran, which ends the loading state
                        // set before opening.
                        file.Datasets.ToList().ForEach(d =>
                        {
                            d.IsLoading = false;
                        });

                        if (DataSubset != null)
                        {
                            foreach (Variable v in file.Datasets.SelectMany(d => d.AllVariables()))
                            {
                                // Rewrites the first case-insensitive match of each variable name
                                // in the subset to the variable's exact casing. With variable AGE
                                // and subset "age > 30", the text becomes "AGE > 30". Later
                                // matches of the same name, and names found inside longer words,
                                // are treated the same way.
                                int startIndex = DataSubset.IndexOf(v.Name, StringComparison.OrdinalIgnoreCase);
                                
                                if (startIndex >= 0)
                                {
                                    StringBuilder sb = new StringBuilder(DataSubset);
                                    sb.Remove(startIndex, v.Name.Length);
                                    sb.Insert(startIndex, v.Name);
                                    DataSubset = sb.ToString();
                                }
                            }
                            // The expression is parsed against SQL tables built from all datasets
                            // of this file. The filter itself goes only onto the first dataset.
                            SQLDataTable[] tables = file.Datasets.Select(d => d.ToSQLTable()).ToArray();
                            Expression expression = null;
                            SQLHelper helper = new SQLHelper(tables);
                            expression = helper.ParseExpression(DataSubset, true);
                            Type outputType = expression.GetResultType();
                            // The result-type check runs before the parser-error check. Both
                            // failures return early and leave the file open and unfiltered, which
                            // also skips the SQL executer refresh at the end.
                            if (outputType == null || outputType != typeof(bool))
                            {
                                MainWindowVM.Instance.MessageBar.Text = "Could not parse the expression: " + expression + ". Ensure the expression is a boolean.";
                                return;
                            }
                            if (helper.Parser.Errors.Count > 0)
                            {
                                MainWindowVM.Instance.MessageBar.Text = "Could not parse the expression: " + expression + ". Ensure the expression is valid, with existing variables.";
                                return;
                            }
                            try
                            {
                                // The filter executes through the DataManager and is recorded in
                                // the dataset's Actions on the UI thread. Invoke passes an
                                // exception from either step back to this catch.
                                DatasetFilterAction action = new DatasetFilterAction(file.Datasets[0], new SQLFilter(expression));
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CoreVM.Instance.DataManager.Execute(action);
                                    file.Datasets[0].Actions.Add(action);
                                });
                            }
                            catch (Exception)
                            {
                                MainWindowVM.Instance.MessageBar.Text = "Could not apply filter: " + DataSubset + ". Ensure the subset is valid, with existing variables.";
                                return;
                            }
                        }
                        // The SQL executer's dataset list is refreshed only once it is initialized
                        // and not importing.
                        if (MainWindowVM.Instance.SQLExecuterVM.Initialized && !MainWindowVM.Instance.SQLExecuterVM.Importing)
                            MainWindowVM.Instance.SQLExecuterVM.RefreshDatasets();
                    }
                    catch (IOException exc)
                    {
                        if (exc.Message == "Unable to open OleDbConnection")
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                string[] options = new[] { "Continue", "Close" };
                                int opt = MessageDialog.Show("Opening SAS Data", null, "In order to open .sas7bdat files with Datasly, we will need to install the free SAS component 'SAS Providers for OLE DB'.\n\nIf you press 'Continue', the installer will automatically be downloaded and installed. You will need to re-open Datasly after installation is complete.", options);
                                if (opt == 0)
                                {
                                    bool agreed = TermsOfService.Show("SAS Providers for OLE DB Terms of Use", SAS_PROVIDERS_LICENSE);
                                    if (agreed)
                                    {
                                        Downloads.SASProvidersForOLEDB d = new Downloads.SASProvidersForOLEDB();
                                        d.Download();
                                    }
                                }
                            }));
                        }
                        else
                        {
                            int ind = i;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nMake sure that the file is not already in use and that the format is valid.", Files[ind]), "OK");
                            }));
                        }
                    }
                });

                // Passed with every file's work. Each callback reads the shared openedDataFiles
                // list, so the callback for the third file re-applies date formats to all three
                // files and raises DatafilesImported with three entries. RefreshDataFormats runs
                // outside the Dispatcher call.
                System.Action<object> ApplyFormats = oi =>
                {
                    DataManager.RefreshDataFormats();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Properties.Settings.Default.ApplyDateFormatsByDefault)
                        {
                            foreach (Dataset ds in openedDataFiles.SelectMany(df => df.Datasets))
                            {
                                foreach (Variable v in ds.AllVariables())
                                {
                                    if (v.ApplicableFormat is DataModel.Data.Formats.SASFormats.Defaults.SASDateTimeFormat)
                                    {
                                        // A date variable gets its applicable format, as in the
                                        // synchronous loader, so files opened earlier keep theirs.
                                        v.DataFormat = v.ApplicableFormat;
                                    }
                                }
                            }
                        }

                        if (DatafilesImported != null)
                        {
                            DatafilesImported(openedDataFiles.ToArray());
                        }
                    });
                };

                // Awaiting here keeps the loop from starting the next file until this one's work
                // and callback are handed back.
                await Worker.DoWorkAsyncAwait(work, ApplyFormats);
            }
        }

        /// <summary>
        /// Looks for formats.* in one folder, excluding .dvproj, and keeps only the listed
        /// extensions (exact, case-sensitive match). Calling with no extensions passes an empty
        /// params array, which matches nothing, while passing null accepts any extension. The
        /// result is the first format file loaded, or null.
        /// </summary>
        public DataFile ImportFormatFile(DirectoryInfo Directory, params string[] Extensions)
        {
            string[] formatFiles = Directory.GetFiles("formats.*")
                .Where(f => (Extensions == null || Extensions.Contains(f.Extension)) && !f.Extension.ToLower().Equals(".dvproj")).Select(f => f.FullName).ToArray();
            if (formatFiles.Length > 0)
            {
                // Synchronous, so the format datasets are already in the project, hidden, when
                // this method returns.
                var dataFiles = ImportDataFiles(formatFiles, true);
                return dataFiles.Length > 0 ? dataFiles[0] : null;
            }
            return null;
        }

        /// <summary>
        /// Places each dataset of a file into the visible or hidden list, settles ID collisions
        /// with the user, keeps names unique, updates formats and records the file as recently
        /// opened. It touches ObservableCollections bound to the UI, so callers run it on the UI
        /// thread.
        /// </summary>
        public void OpenDataFile(DataFile File, bool Visible = true, bool UpdateFormats = true)
        {
            DataManager.Project.Changes |= DataModel.Data.DataChanges.Datafiles;
            List<Dataset> allDatasets = DataManager.Project.AllDatasets().ToList();
            // IDs must be unique across the project, because ToDictionary throws on a duplicate
            // key. Datasets without an ID are left out of collision checks.
            Dictionary<DatasetID, Dataset> existingsByID = allDatasets.Where(d => d.ID != null).ToDictionary(d => d.ID, d => d);
            bool containsFormats = false;
            // With Visible false, every dataset of the file goes hidden. Otherwise the visible
            // list is used until it reaches VISIBLE_DATASETS_IMPORT_LIMIT.
            ObservableCollection<Dataset> datasets = !Visible || DataManager.Project.Datasets.Count >= VISIBLE_DATASETS_IMPORT_LIMIT ? DataManager.Project.HiddenDatasets : DataManager.Project.Datasets;
            foreach (Dataset ds in File.Datasets)
            {
                // This first ID uses the name from the file, before any renaming, so a re-import
                // of the same path and name finds the dataset opened earlier.
                ds.ID = new DatasetID(File.Location, ds.Name);
                // Switches to hidden partway through a file. With 8 visible datasets and a
                // 4-dataset file, the first two make it 10 and the last two go to HiddenDatasets.
                if (datasets == DataManager.Project.Datasets && DataManager.Project.Datasets.Count >= VISIBLE_DATASETS_IMPORT_LIMIT)
                {
                    datasets = DataManager.Project.HiddenDatasets;
                };
                int insertIndex = datasets.Count;
                if (existingsByID.TryGetValue(ds.ID, out Dataset existing))
                {
                    if (ds.IsFormats)
                    {
                        continue;
                    }

                    // The option index maps 0 to import as new, 1 to replace, 2 to view existing
                    // and 3 to cancel. A return of -1 and the last index both skip this dataset.
                    List<string> options = new List<string>() { "Import as a new dataset", "Replace", "View existing", "Cancel" };
                    int chosenOption = MessageDialog.Show("Confirm", null, string.Format("Another dataset exists with the same name ({0}) and location.\nPlease choose an action.", ds.Name), -1, options.ToArray());
                    if (chosenOption == -1 || chosenOption == options.Count - 1)
                    {
                        continue;
                    }

                    // View existing moves a hidden dataset into the visible list, even past the
                    // limit, and selects its tab. When no tab shows it, First throws, the empty
                    // catch swallows it, and the code falls through to add the new dataset as with
                    // option 0.
                    if (chosenOption == 2)
                    {
                        MainWindowVM.Instance.ShowProjectPane();

                        if (!DataManager.Project.Datasets.Contains(existing))
                        {
                            DataManager.Project.HiddenDatasets.Remove(existing);
                            DataManager.Project.Datasets.Add(existing);
                        }

                        try
                        {
                            DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().First(t => t.DataGridVM.Dataset == existing);
                            MainWindowVM.Instance.SetSelectedTab(tab, string.Format("Opening dataset {0}...", tab.DataGridVM.Dataset.Name));
                            continue;
                        }
                        catch
                        {

                        }
                    }

                    if (chosenOption == 1)
                    {
                        // Replace puts the new dataset at the old one's index in the target list,
                        // or at 0 when the old one is in the other list. Removing the old dataset
                        // from allDatasets frees its name, so GetUniqueName can return the same
                        // name for the replacement.
                        insertIndex = Math.Max(0, datasets.IndexOf(existing));
                        int existingCoreIndex = DataManager.Project.Datasets.IndexOf(existing);
                        if (existingCoreIndex != -1)
                        {
                            DataManager.Project.Datasets.RemoveAt(existingCoreIndex);
                        }
                        else
                        {
                            DataManager.Project.HiddenDatasets.Remove(existing);
                        }
                        allDatasets.Remove(existing);
                    }
                }
                // The ID is rebuilt from the final name, so two datasets from one path keep
                // distinct IDs after a rename. allDatasets is not updated with the inserted
                // dataset.
                ds.Name = allDatasets.GetUniqueName(ds.Name);
                ds.ID = new DatasetID(File.Location, ds.Name);
                datasets.Insert(insertIndex, ds);
                if (ds.IsFormats)
                {
                    containsFormats = true;
                }
            }

            // If the file brought format datasets, all formats are rebuilt. Otherwise only this
            // file's variables are matched against the current formats. Callers that pass false
            // refresh formats themselves afterwards.
            if (UpdateFormats)
            {
                if (containsFormats)
                {
                    DataManager.RefreshDataFormats();
                }
                else
                {
                    foreach (Variable v in File.Datasets.SelectMany(d => d.AllVariables()))
                    {
                        v.UpdateApplicableFormat(DataManager.DataFormats);
                    }
                }
            }
            AddToRecentlyOpened(File);
        }

        /// <summary>
        /// Follows the same placement rules as OpenDataFile, but any dataset whose ID already
        /// exists is replaced in place without a prompt. Format datasets with an existing ID are
        /// still skipped. The SQL executer's dataset list is refreshed at the end.
        /// </summary>
        public void ReplaceDataFile(DataFile File, bool Visible = true, bool UpdateFormats = true)
        {
            DataManager.Project.Changes |= DataModel.Data.DataChanges.Datafiles;
            List<Dataset> allDatasets = DataManager.Project.AllDatasets().ToList();
            Dictionary<DatasetID, Dataset> existingsByID = allDatasets.Where(d => d.ID != null).ToDictionary(d => d.ID, d => d);
            bool containsFormats = false;
            ObservableCollection<Dataset> datasets = !Visible || DataManager.Project.Datasets.Count >= VISIBLE_DATASETS_IMPORT_LIMIT ? DataManager.Project.HiddenDatasets : DataManager.Project.Datasets;
            foreach (Dataset ds in File.Datasets)
            {
                ds.ID = new DatasetID(File.Location, ds.Name);

                if (datasets == DataManager.Project.Datasets && DataManager.Project.Datasets.Count >= VISIBLE_DATASETS_IMPORT_LIMIT)
                {
                    datasets = DataManager.Project.HiddenDatasets;
                };
                int insertIndex = datasets.Count;
                if (existingsByID.TryGetValue(ds.ID, out Dataset existing))
                {
                    if (ds.IsFormats)
                    {
                        continue;
                    }
                    insertIndex = Math.Max(0, datasets.IndexOf(existing));
                    int existingCoreIndex = DataManager.Project.Datasets.IndexOf(existing);
                    if (existingCoreIndex != -1)
                    {
                        DataManager.Project.Datasets.RemoveAt(existingCoreIndex);
                    }
                    else
                    {
                        DataManager.Project.HiddenDatasets.Remove(existing);
                    }
                    allDatasets.Remove(existing);
                }
                ds.Name = allDatasets.GetUniqueName(ds.Name);
                ds.ID = new DatasetID(File.Location, ds.Name);
                datasets.Insert(insertIndex, ds);
                if (ds.IsFormats)
                {
                    containsFormats = true;
                }
            }

            if (UpdateFormats)
            {
                if (containsFormats)
                {
                    DataManager.RefreshDataFormats();
                }
                else
                {
                    foreach (Variable v in File.Datasets.SelectMany(d => d.AllVariables()))
                    {
                        v.UpdateApplicableFormat(DataManager.DataFormats);
                    }
                }
            }

            AddToRecentlyOpened(File);

            if (MainWindowVM.Instance.SQLExecuterVM.Initialized && !MainWindowVM.Instance.SQLExecuterVM.Importing)
                MainWindowVM.Instance.SQLExecuterVM.RefreshDatasets();
        }

        /// <summary>
        /// Reloads the file behind the selected dataset tab through the Worker and swaps its
        /// datasets in with ReplaceDataFile. It then selects the tab of the reloaded dataset and
        /// offers to re-apply the old dataset's actions. The tab must be a DatasetTabItemVM, or the
        /// cast throws.
        /// </summary>
        public async void ReloadDataset(TabItemVM selectedTab)
        {
            List<BaseAction> Actions = new List<BaseAction>();
            DatasetTabItemVM dsTab = (DatasetTabItemVM)selectedTab;
            Dataset currentDS = dsTab.DataGridVM.Dataset;
            Dataset ds = null;
            string currentDSPath = currentDS.ID.Location;

            Work work = new Work(string.Format("Reloading {0}", currentDSPath), WorkStatus.Foreground, () =>
            {
                FileInfo fileInfo = new FileInfo(currentDSPath);
                DataFileIO reader = DataManager.FileReaders.FirstOrDefault(r => r.CanReadFile(fileInfo.Extension));
                if (reader == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nFormat is not supported.", currentDSPath), "OK");
                    }));
                    return;
                }
                try
                {
                    DataFile file;
                    using (FileStream f = File.OpenRead(currentDSPath))
                    {
                        file = reader.ReadDataFile(f, false);
                        file.Location = currentDSPath;
                    }

                    file.Name = fileInfo.Name;

                    if (file.Datasets.Count() == 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageDialog.Show("File Error", null, string.Format("No datasets were found in '{0}'", currentDSPath), "OK");
                        }));
                        return;
                    }
                    // ds is set only after a successful read and is the only signal the caller
                    // checks. It stays null on every error path, which ends the method after the
                    // await.
                    ds = file.Datasets[0];

                    // The replacement is only posted, so it may not have run when the work's await
                    // ends. The one-second delay below comes before the tab lookup that depends on
                    // it.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ReplaceDataFile(file);
                        if (Properties.Settings.Default.ApplyDateFormatsByDefault)
                        {
                            foreach (Variable v in ds.AllVariables())
                            {
                                if (v.ApplicableFormat is DataModel.Data.Formats.SASFormats.Defaults.SASDateTimeFormat)
                                {
                                    v.DataFormat = v.ApplicableFormat;
                                }
                            }
                        }
                        // For each distinct-values grid panel whose dataset has the reloaded first
                        // dataset's name, the variable list is rebuilt from the reloaded variables
                        // whose names the panel already had. A panel with A and C, reloaded with
                        // A, B and C, keeps the new A and C.
                        foreach (object t in MainWindowVM.Instance.RightWindowDockPanelVM.Items)
                        {
                            if (t is DockPanelVM dockPanel)
                            {
                                foreach (object o in dockPanel.Items)
                                {
                                    if (o is DistinctDatasetGridPanelVM distinctDGVM)
                                    {
                                        if (file.Datasets[0].Name != distinctDGVM.InnerDataContext.Dataset.Name)
                                            continue;
                                        HashedObservableCollection<Variable> whitelist = new HashedObservableCollection<Variable>(file.Datasets[0].Variables.Where(v => distinctDGVM.InnerDataContext.Dataset.Variables.Any(va => va.Name == v.Name)));
                                        distinctDGVM.InnerDataContext.Dataset.Variables = whitelist;
                                    }
                                }
                            }
                        }
                    }));
                }
                catch (IOException)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nMake sure that the file has not been moved, is not already in use, and that the format is valid.", currentDSPath), "OK");
                    }));
                }
            });

            await (Worker.DoWorkAsyncAwait(work));

            if (ds == null)
            {
                return;
            }

            await Task.Delay(1000);

            Application.Current.Dispatcher.Invoke(() =>
            {
                DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().Where(t => t.DataGridVM.Dataset.Name == ds.Name).FirstOrDefault();
                if (tab != null && tab != MainWindowVM.Instance.TabControlVM.SelectedItem)
                {
                    MainWindowVM.Instance.TabControlVM.SelectedItem = tab;
                }
            });

            // Changes are read from the dataset that was replaced. Answer 0 (Yes) collects that
            // dataset's distinct actions from the main data view tree and executes them through
            // the same tree.
            if (currentDS.Changes != DataModel.Data.DataChanges.None)
            {
                int choice = -1;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    choice = MessageDialog.Show("Save Data View", null, "Changes were detected on your dataset. Would you like to re-apply them to the reloaded dataset?", new string[] { "Yes", "No" });
                });

                if (choice == 0)
                {
                    DataViewTreeVM datacontext = MainWindowVM.Instance.MainDataViewPaneVM.InnerDataContext;
                    Actions = datacontext.GetDistinctActions(currentDS);
                    if (Actions.Count > 0)
                    {
                        datacontext = MainWindowVM.Instance.MainDataViewPaneVM.InnerDataContext;
                        datacontext.ExecuteActions(Actions);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads like ReloadDataset, but does the swap itself inside the work and inserts only
        /// the first dataset of the file. The new dataset always goes into the visible list. An old
        /// dataset that was hidden gives index -1, so the reloaded dataset is inserted at position
        /// 0.
        /// </summary>
        public async void ReloadDatasetOld(TabItemVM selectedTab)
        {
            List<BaseAction> Actions = new List<BaseAction>();
            DatasetTabItemVM dsTab = (DatasetTabItemVM)selectedTab;
            Dataset currentDS = dsTab.DataGridVM.Dataset;
            Dataset ds = null;
            string currentDSPath = currentDS.ID.Location;

            Work work = new Work(string.Format("Reloading {0}", currentDSPath), WorkStatus.Foreground, () =>
            {
                FileInfo fileInfo = new FileInfo(currentDSPath);
                DataFileIO reader = DataManager.FileReaders.FirstOrDefault(r => r.CanReadFile(fileInfo.Extension));
                if (reader == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nFormat is not supported.", currentDSPath), "OK");
                    }));
                    return;
                }
                try
                {
                    DataFile file;
                    using (FileStream f = File.OpenRead(currentDSPath))
                    {
                        file = reader.ReadDataFile(f, false);
                        file.Location = currentDSPath;
                    }

                    file.Name = fileInfo.Name;

                    if (file.Datasets.Count() == 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageDialog.Show("File Error", null, string.Format("No datasets were found in '{0}'", currentDSPath), "OK");
                        }));
                        return;
                    }
                    ds = file.Datasets[0];
                }
                catch (IOException)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageDialog.Show("File Error", null, string.Format("Unable to read data file '{0}'.\nMake sure that the file has not been moved, is not already in use, and that the format is valid.", currentDSPath), "OK");
                    }));
                    return;
                }


                List<Dataset> allDatasets = DataManager.Project.AllDatasets().ToList();
                ObservableCollection<Dataset> container = DataManager.Project.Datasets;
                int insertIndex = Math.Max(0, container.IndexOf(currentDS));
                int existingIndex = DataManager.Project.Datasets.IndexOf(currentDS);
                if (existingIndex != -1)
                {
                    // The project's list lock is held on the worker thread while the UI thread
                    // removes the dataset, so other code that takes the same lock waits for the
                    // removal.
                    lock (DataManager.Project._datasetLock)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DataManager.Project.Datasets.RemoveAt(existingIndex);
                        });
                    }
                }
                else
                {
                    lock (DataManager.Project._hiddenLock)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DataManager.Project.HiddenDatasets.Remove(currentDS);
                        });
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    allDatasets.Remove(currentDS);
                    ds.Name = allDatasets.GetUniqueName(ds.Name);
                    ds.ID = new DatasetID(currentDSPath, ds.Name);
                    container.Insert(insertIndex, ds);
                    DataManager.RefreshDataFormats();
                    if (Properties.Settings.Default.ApplyDateFormatsByDefault)
                    {
                        foreach (Variable v in ds.AllVariables())
                        {
                            if (v.ApplicableFormat is DataModel.Data.Formats.SASFormats.Defaults.SASDateTimeFormat)
                            {
                                v.DataFormat = v.ApplicableFormat;
                            }
                        }
                    }
                });
                // The re-apply prompt and the action replay run inside the work, so they finish
                // before the work's await returns.
                if (currentDS.Changes != DataModel.Data.DataChanges.None)
                {
                    int choice = -1;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        choice = MessageDialog.Show("Save Data View", null, "Changes were detected on your dataset. Would you like to re-apply them to the reloaded dataset?", new string[] { "Yes", "No" });
                    });

                    if (choice == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().Where(t => t.DataGridVM.Dataset.Name == ds.Name).FirstOrDefault();
                            if (tab != null && tab != MainWindowVM.Instance.TabControlVM.SelectedItem)
                            {
                                MainWindowVM.Instance.TabControlVM.SelectedItem = tab;
                            }
                        });

                        DataViewTreeVM datacontext = MainWindowVM.Instance.MainDataViewPaneVM.InnerDataContext;
                        Actions = datacontext.GetDistinctActions(currentDS);
                        if (Actions.Count > 0)
                        {
                            datacontext = MainWindowVM.Instance.MainDataViewPaneVM.InnerDataContext;
                            datacontext.ExecuteActions(Actions);
                        }
                    }
                }
            });

            Action<object> SelectRefreshedTab = (i) =>
            {
                DatasetTabItemVM tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().Where(t => t.DataGridVM.Dataset.Name == ds.Name).FirstOrDefault();
                if (tab != null && tab != MainWindowVM.Instance.TabControlVM.SelectedItem)
                {
                    try
                    {
                        MainWindowVM.Instance.TabControlVM.SelectedItem = tab;
                    }
                    catch { }
                }
            };

            await (Worker.DoWorkAsyncAwait(work));

            if (ds == null)
            {
                return;
            }

            lock (MainWindowVM.Instance.TabControlVM._tabsLock)
            {
                DatasetTabItemVM datasetTab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().Where(t => t.DataGridVM.Dataset.Name == ds.Name).FirstOrDefault();
                if (datasetTab != null && datasetTab != MainWindowVM.Instance.TabControlVM.SelectedItem)
                {
                    MessageBox.Show(datasetTab.Header);
                    try
                    {
                        MainWindowVM.Instance.TabControlVM.SelectedItem = datasetTab;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reads a project file and hands the project to OpenProject. An IOException is logged and
        /// reported, and OpenProject is still called with the project as far as FromByteArray
        /// filled it.
        /// </summary>
        public void ImportProject(string Fname)
        {
            Project proj = new Project();
            proj.Location = Fname;
            try
            {
                proj.FromByteArray(File.ReadAllBytes(Fname));
            }
            catch (IOException ioe)
            {
                App.WriteToLog(ioe.Message);
                MessageDialog.Show("Confirm", null, string.Format("Unable to read project file '{0}'.\nFile may be corrupted", Fname), "OK");
            }
            OpenProject(proj);
        }

        /// <summary>
        /// UnloadProject gives no result back. A cancel in its save prompt leaves the current
        /// project loaded, and then it stays.
        /// </summary>
        public void OpenProject(Project Project)
        {
            // UnloadProject sets Project to null only when it completes. A non-null Project
            // afterwards means the prompt was cancelled or the save dialog was dismissed, and the
            // new project is not opened.
            if (DataManager.Project != null)
            {
                UnloadProject(true, true);
                if (DataManager.Project != null)
                    return;
            }
            DataManager.Project = Project;

            // Recorded only after the project has become current.
            AddToRecentlyOpened(Project);
        }

        /// <summary>
        /// Matches by Location. A match keeps the existing entry, takes the new project's name and
        /// moves to the front. A project with a null Location never matches, so it is added as a
        /// new entry.
        /// </summary>
        private void AddToRecentlyOpened(Project Project)
        {
            Project p = RecentlyOpenedProjects.FirstOrDefault(rp => rp.Location != null && rp.Location.Equals(Project.Location));
            if (p != null)
            {
                p.Name = Project.Name;
            }
            else
            {
                p = Project;
            }
            AddToRecentlyOpened(RecentlyOpenedProjects, p, MAX_RECENTLY_OPENED_PROJECTS);
        }

        /// <summary>
        /// Location must be set, because the folder is derived from it with FileInfo. The folder
        /// list is updated before the file list, and both move the entry to the front.
        /// </summary>
        private void AddToRecentlyOpened(DataFile File)
        {
            DataFile df = RecentlyOpenedDataFiles.FirstOrDefault(rf => rf.Location != null && rf.Location.Equals(File.Location));
            if (df != null)
            {
                df.Name = File.Name;
            }
            else
            {
                df = File;
            }

            // Uses the matched entry's Location, which equals the new file's, so the folder is the
            // same either way.
            DirectoryInfo dir = new FileInfo(df.Location).Directory;

            AddToRecentlyOpened(RecentlyOpenedFolders, dir, MAX_RECENTLY_OPENED_FOLDERS, (d1, d2) => d1.FullName.Equals(d2.FullName));
            AddToRecentlyOpened(RecentlyOpenedDataFiles, df, MAX_RECENTLY_OPENED_DATAFILES);
        }

        /// <summary>
        /// Moves a matching item to the front, or inserts the item at the front and drops the last
        /// one when the list grows past MaxItems. With a cap of 3 and [C, B, A], adding D gives [D,
        /// C, B, A] and then [D, C, B]. Adding B next moves it, giving [B, D, C]. Without a
        /// comparer, IndexOf uses the type's equality.
        /// </summary>
        private void AddToRecentlyOpened<T>(ObservableCollection<T> Collection, T Item, int MaxItems, Func<T, T, bool> Comparer = null)
        {
            int existingIndex;
            if (Comparer == null)
                existingIndex = Collection.IndexOf(Item);
            else
            {
                existingIndex = -1;
                for (int i = 0; i < Collection.Count; i++)
                {
                    if (Comparer(Collection[i], Item))
                    {
                        existingIndex = i;
                        break;
                    }
                }
            }
            if (existingIndex != -1)
            {
                Collection.Move(existingIndex, 0);
            }
            else
            {
                Collection.Insert(0, Item);
                if (Collection.Count > MaxItems)
                {
                    Collection.RemoveAt(Collection.Count - 1);
                }
            }
        }

        /// <summary>
        /// Needs a current project. A prompt appears when the project reports changes or any open
        /// dataset tab has changes. Cancel (index 2, also the dialog's default) or a failed Save As
        /// leaves everything as it was. No saves without prompting. The tabs are closed before
        /// Project is set to null.
        /// </summary>
        public void UnloadProject(bool Interactive = true, bool CloseTabs = true)
        {
            DatasetTabItemVM[] tabs = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().ToArray();
            DatasetTabItemVM[] changedTabs = tabs.Where(t => t.DataGridVM.Dataset.Changes != DataModel.Data.DataChanges.None).ToArray();

            if (DataManager.Project.HasChanges() || changedTabs.Length > 0)
            {
                int option = MessageDialog.Show("Confirm", null, "Save changes made to the project?", 2, "Yes", "No", "Cancel");
                if (option == 2)
                {
                    return;
                }
                else if (option == 0)
                {
                    // Only a .dvproj can be chosen here. A false return, from a dismissed dialog
                    // or the save limit, aborts the unload.
                    if (!SaveAs(false, true))
                    {
                        return;
                    }
                }
            }
            if (CloseTabs)
            {
                foreach (DatasetTabItemVM tab in tabs)
                {
                    tab.Close(MainWindowVM.Instance.TabControlVM);
                }
            }
            DataManager.Project = null;
        }
        /// <summary>
        /// Closes every tab showing the dataset and removes it from both project lists; removing an
        /// absent item does nothing. The project is marked changed, and formats are rebuilt when a
        /// format dataset leaves.
        /// </summary>
        public void UnloadDataset(Dataset Dataset)
        {
            DatasetTabItemVM[] tabs = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().Where(dt => dt.DataGridVM.Dataset == Dataset).ToArray();
            foreach (DatasetTabItemVM tab in tabs)
            {
                tab.Close(MainWindowVM.Instance.TabControlVM);
            }
            DataManager.Project.Datasets.Remove(Dataset);
            DataManager.Project.HiddenDatasets.Remove(Dataset);
            DataManager.Project.Changes |= DataModel.Data.DataChanges.Dataset;
            if (Dataset.IsFormats)
            {
                DataManager.RefreshDataFormats();
            }
        }

        public bool SaveAs(bool Async, bool ProjectOnly)
        {
            // The default file name comes from the only visible dataset when there is exactly one.
            // Otherwise it is the project name, or "Document" when there is none.
            Dataset[] selectedDatasets = Instance.DataManager.Project.Datasets.ToArray();
            string fileName;
            if (selectedDatasets != null && selectedDatasets.Length == 1)
            {
                fileName = selectedDatasets[0].Name;
            }
            else
            {
                fileName = Instance.DataManager.Project != null && Instance.DataManager.Project.Name != null ? Instance.DataManager.Project.Name : "Document";
            }

            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = fileName;
            dialog.DefaultExt = ".dvproj";
            // The project-only filter offers just .dvproj. Otherwise the writer list is appended
            // after it, so the dialog starts on the project type.
            if (ProjectOnly)
            {
                dialog.Filter = string.Format("Datasly Documents ({0})|*{0}", ".dvproj");
            }
            else
            {
                dialog.Filter = GetSaveFileBrowseString();
            }

            // Returns true once a save or export has been started, even asynchronously, and false
            // when the dialog is dismissed or the save check stops it.
            if (dialog.ShowDialog().Value)
            {
                FileInfo saveAsFile = new FileInfo(dialog.FileName);
                // The extension test is case-sensitive. Any other extension is exported through
                // the writer that accepts it.
                if (saveAsFile.Extension.Equals(".dvproj"))
                {
                    bool continueExecution = true;
                    // Saving a project is allowed while the account's premium expiry is in the
                    // future, or when the build is not the commercial one. Otherwise the user is
                    // asked, and both listed options stop the save.
                    bool canSaveProject = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;
                    if (!canSaveProject)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            int option = MessageDialog.Show("Info", null, "The free version of Datasly does not allow to save your project.", "Learn more", "Cancel");
                            if (option == 0)
                            {
                                Process.Start("https://www.vendor.example/pricing");
                                continueExecution = false;
                            }
                            if (option == 1)
                            {
                                continueExecution = false;
                            }
                        });
                    }
                    if (!continueExecution) return false;
                    SaveProject(dialog.FileName, Async);
                }
                else
                {
                    Export(dialog.FileName, Async);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// With a file name, the project's Location and Name are taken from it, the name without
        /// its extension. Passing null reuses the current Location and throws when there is none.
        /// Location and Name are set before the work runs.
        /// </summary>
        public void SaveProject(string FileName, bool Async)
        {
            if (FileName != null)
            {
                DataManager.Project.Location = FileName;
                DataManager.Project.Name = Path.GetFileNameWithoutExtension(FileName);
            }
            else
            {
                if (DataManager.Project.Location == null)
                {
                    throw new ArgumentNullException("Filename cannot be empty when project location is not set");
                }
            }

            Work work = new Work(string.Format("Saving project"), WorkStatus.Foreground, () =>
            {
                // The project is locked during serialisation and the write, and
                // DataManager.SaveProject runs after the bytes are on disk. An asynchronous call
                // returns before any of this happens.
                lock (DataManager.Project)
                {
                    byte[] b = DataManager.Project.ToByteArray();
                    File.WriteAllBytes(DataManager.Project.Location, b);
                    DataManager.SaveProject();
                }
            });

            if (Async)
            {
                Worker.DoWorkAsync(work);
            }
            else
            {
                Worker.DoWork(work);
            }
        }

        /// <summary>
        /// Writes every visible dataset of the project to one file, with the writer chosen by
        /// lower-cased extension and CanWriteDataFile. A writer without multi-dataset support,
        /// given several datasets, writes only the selected tab's dataset after confirmation.
        /// File.Create overwrites an existing file.
        /// </summary>
        public void Export(string FileName, bool Async)
        {
            FileInfo outFileInfo = new FileInfo(FileName);
            DataFile df = new DataFile(DataManager.Project.Name, FileName, DataManager.Project.Datasets.ToArray());
            DataFileIO writer = DataManager.FileWriters.FirstOrDefault(w => w.CanWriteDataFile(outFileInfo.Extension.ToLower(), df));
            if (writer == null)
            {
                MessageDialog.Show("Unsupported format", null, "Selected format is not supported", "OK");
                return;
            }

            if (df.Datasets.Count > 1 && !writer.MultiSupport)
            {
                int option = MessageDialog.Show("Warning", null, "The selected file type does not support files that contain multiple datasets.  To save only the active dataset, click OK.", "OK", "Cancel");
                if (option != 0)
                {
                    return;
                }

                DatasetTabItemVM selectedTab = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
                if (selectedTab == null)
                {
                    MessageDialog.Show("Error", null, "Please select a dataset tab first", "OK");
                    return;
                }
                else
                {
                    df.Datasets = new BulkObservableCollection<Dataset>(new Dataset[] { selectedTab.DataGridVM.Dataset });
                }
            }

            Work work = new Work(string.Format("Saving..."), WorkStatus.Foreground, () =>
            {
                using (FileStream f = File.Create(FileName))
                {
                    writer.WriteDataFile(df, f);
                }
            });

            if (Async)
            {
                Worker.DoWorkAsync(work);
            }
            else
            {
                Worker.DoWork(work);
            }
        }

        /// <summary>
        /// Follows the same rules as the project export, but for a given file. When narrowing to
        /// the selected tab's dataset, the caller's InputFile.Datasets is replaced with that single
        /// dataset.
        /// </summary>
        public void Export(DataFile InputFile, string OutputFileName, bool Async)
        {
            FileInfo outFileInfo = new FileInfo(OutputFileName);
            DataFileIO writer = DataManager.FileWriters.FirstOrDefault(w => w.CanWriteDataFile(outFileInfo.Extension.ToLower(), InputFile));
            if (writer == null)
            {
                MessageDialog.Show("Unsupported format", null, "Selected format is not supported", "OK");
                return;
            }
            if (InputFile.Datasets.Count > 1 && !writer.MultiSupport)
            {
                int option = MessageDialog.Show("Warning", null, "The selected file type does not support files that contain multiple datasets.  To save only the active dataset, click OK.", "OK", "Cancel");
                if (option != 0)
                {
                    return;
                }

                DatasetTabItemVM selectedTab = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
                if (selectedTab == null)
                {
                    MessageDialog.Show("Error", null, "Please select a dataset tab first", "OK");
                    return;
                }
                else
                {
                    InputFile.Datasets = new BulkObservableCollection<Dataset>(new Dataset[] { selectedTab.DataGridVM.Dataset });
                }
            }

            Work work = new Work(string.Format("Saving..."), WorkStatus.Foreground, () =>
            {
                using (FileStream f = File.Create(OutputFileName))
                {
                    writer.WriteDataFile(InputFile, f);
                }
            });

            if (Async)
            {
                Worker.DoWorkAsync(work);
            }
            else
            {
                Worker.DoWork(work);
            }
        }

        /// <summary>
        /// Builds the open-dialog filter string. The combined "All supported" entry comes first,
        /// then one entry per reader in registration order, then projects, then all files. A reader
        /// named CSV with input ".csv" adds "CSV Files (.csv)|*.csv". Extensions shared by several
        /// readers appear more than once in the combined entry.
        /// </summary>
        public string GetOpenFileBrowseString()
        {
            List<string> filterList = new List<string>();
            string[] supportedFiles = DataManager.FileReaders.SelectMany(r => r.SupportedInputFiles)
                .Concat(new string[] { ".dvproj" }).ToArray();
            filterList.Add(string.Format("All supported Files ({0})|{1}", string.Join(", ", supportedFiles), string.Join(";", supportedFiles.Select(s => "*" + s))));
            foreach (DataFileIO r in DataManager.FileReaders)
            {
                string entry = string.Format("{0} Files ({1})|{2}", r.Name, string.Join(", ", r.SupportedInputFiles), string.Join(";", r.SupportedInputFiles.Select(s => "*" + s)));
                filterList.Add(entry);
            }
            filterList.Add(string.Format("Datasly Files (*{0})|*{0}", ".dvproj"));
            filterList.Add("All files (*.*)|*.*");
            string fullFilter = string.Join("|", filterList);
            return fullFilter;
        }

        /// <summary>
        /// The project type comes first, and the writers follow in registration order. Each entry
        /// pairs a description with its *.ext patterns joined by semicolons.
        /// </summary>
        public string GetSaveFileBrowseString()
        {
            List<string> filterList = new List<string>();
            filterList.Add(string.Format("Datasly Files (*{0})|*{0}", ".dvproj"));
            foreach (DataFileIO w in DataManager.FileWriters)
            {
                string entry = string.Format("{0} Files ({1})|{2}", w.Name, string.Join(", ", w.SupportedOutputFiles), string.Join(";", w.SupportedOutputFiles.Select(s => "*" + s)));
                filterList.Add(entry);
            }
            string fullFilter = string.Join("|", filterList);
            return fullFilter;
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when anyone has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropName));
            }
        }
        #endregion
    }
}
