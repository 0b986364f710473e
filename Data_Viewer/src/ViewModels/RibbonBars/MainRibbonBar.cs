/*
 * Builds the view model behind the main ribbon: it exposes the commands the ribbon binds to, some
 * taken from StaticCommands and the rest built in SetCommands as lambdas over the CoreVM and
 * MainWindowVM singletons. It mirrors the shared recently opened data file and folder collections
 * into menu item lists by handling their CollectionChanged events, and a Reset pass in the
 * constructor seeds those lists. Many commands may run only while CoreVM's worker is Idle, and
 * several also need a dataset tab to be selected. Status changes on the worker and index changes
 * on the data manager make those commands re-query CanExecute on the UI dispatcher.
 */
using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.Views.Messages;
using Data_Viewer.Commands;
using Data_Viewer.DataViewers;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using OxyPlot.Wpf;
using SAS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace Data_Viewer.ViewModels.RibbonBars
{
    /// <summary>
    /// Raises PropertyChanged for its four settable state properties so the ribbon's bindings
    /// update. The command properties and the collection properties do not raise it, so they are
    /// expected to be set before the view binds, which the constructor does.
    /// </summary>
    public class MainRibbonBar : INotifyPropertyChanged
    {
        bool _isDropDownVisible;
        /// <summary>
        /// Backing field for HideThirdParty, which CheckInstallEnvironment sets from the debugger
        /// state and App.CommercialVersion.
        /// </summary>
        bool _hide3rdParty;
        Brush _defaultColor;
        /// <summary>
        /// Starts false, so highlighting is off until something sets IsHighlightEnabled.
        /// </summary>
        bool _isHighlightedEnabled = false;

        public DelegateCommand<object> FindCommand { get; set; }
        public ICommand OpenCommand { get; set; }
        public DelegateCommand<object> OpenFromSASLibraryCommand { get; set; }
        public DelegateCommand<object> FilterCommand { get; set; }
        public DelegateCommand<object> ViewInExcelCommand { get; set; }
        public DelegateCommand<object> OpenInLINQPadCommand { get; set; }
        public DelegateCommand<object> OpenLibraryInLINQPadCommand { get; set; }
        public DelegateCommand<object> OpenPivotTable { get; set; }
        public DelegateCommand<object> ChartingCommand { get; set; }
        public DelegateCommand<object> SaveCommand { get; set; }
        public DelegateCommand<object> SaveAsCommand { get; set; }
        public DelegateCommand<object> UndoCommand { get; set; }
        public DelegateCommand<object> RedoCommand { get; set; }
        public DelegateCommand<object> AutoGroupCommand { get; set; }
        public DelegateCommand<object> UngroupAllCommand { get; set; }
        public DelegateCommand<object> CompareSingleCommand { get; set; }
        public DelegateCommand<object> CompareBulkCommand { get; set; }
        public DelegateCommand<object> SQLExecuteCommand { get; set; }
        public DelegateCommand<object> SaveDataViewCommand { get; set; }
        public DelegateCommand<object> AddColumnCommand { get; set; }
        public DelegateCommand<object> ShowHideAutoFilterRow { get; set; }
        public DelegateCommand<object> ClearAllFiltersCommand { get; set; }
        public DelegateCommand<object> NewProjectCommand { get; set; }
        public DelegateCommand<object> AboutCommand { get; set; }
        public DelegateCommand<object> UserGuideCommand { get; set; }
        public DelegateCommand<object> FeedbackCommand { get; set; }
        public DelegateCommand<object> AnnouncementCommand { get; set; }
        public DelegateCommand<object> NewCellCommentCommand { get; set; }
        public DelegateCommand<object> NewColumnCommentCommand { get; set; }
        public DelegateCommand<object> DefaultColorCellCommand { get; set; }
        public DelegateCommand<object> ChangeColorCommand { get; set; }
        public DelegateCommand<object> ReviewCommentsCommand { get; set; }
        public DelegateCommand<object> ToggleIsHighlightCommand { get; set; }
        public DelegateCommand<object> ClearColorCommand { get; set; }
        public DelegateCommand<object> ReviewColorsCommand { get; set; }
        public DelegateCommand<object> ExitCommand { get; set; }
        public DelegateCommand<object> OptionsCommand { get; set; }
        public DelegateCommand<object> BrowseProjectCommand { get; set; }
        /// <summary>
        /// Typed on Project rather than object, because the recent-projects menu passes the clicked
        /// Project itself as the parameter.
        /// </summary>
        public DelegateCommand<Project> OpenRecentProjectCommand { get; set; }
        public DelegateCommand<object> SignInCommand { get; set; }

        /// <summary>
        /// Menu items derived from RecentlyOpenedDataFiles and kept index-aligned with it by
        /// RecentlyOpenedDataFiles_CollectionChanged; OpenFoldersSource does the same for
        /// RecentlyOpenedFolders.
        /// </summary>
        public ObservableCollection<RibbonMenuItemVM> OpenFilesSource { get; protected set; }
        public ObservableCollection<RibbonMenuItemVM> OpenFoldersSource { get; protected set; }
        /// <summary>
        /// These three collections are the caller's instances and are not copies, so edits made
        /// here (for example removing a missing file) reach every other holder of the same
        /// collection.
        /// </summary>
        public ObservableCollection<Project> RecentlyOpenedProjects { get; protected set; }
        public ObservableCollection<DataFile> RecentlyOpenedDataFiles { get; protected set; }
        public ObservableCollection<DirectoryInfo> RecentlyOpenedFolders { get; protected set; }

        /// <summary>
        /// Cleared by OpenRecentProjectCommand before a project import starts. The setter raises
        /// PropertyChanged even when the value does not change, as do the other three setters here.
        /// </summary>
        public bool IsDropDownVisible
        {
            get { return _isDropDownVisible; }
            set
            {
                _isDropDownVisible = value;
                OnPropertyChanged("IsDropDownVisible");
            }
        }

        public bool HideThirdParty
        {
            get { return _hide3rdParty; }
            set
            {
                _hide3rdParty = value;
                OnPropertyChanged("HideThirdParty");
            }
        }

        public Brush DefaultColor
        {
            get { return _defaultColor; }
            set
            {
                _defaultColor = value;
                OnPropertyChanged("DefaultColor");
            }
        }

        public bool IsHighlightEnabled
        {
            get { return _isHighlightedEnabled; }
            set
            {
                _isHighlightedEnabled = value;
                OnPropertyChanged("IsHighlightEnabled");
            }
        }

        /// <summary>
        /// The constructor parameters share names with the properties, so "this." is needed to tell
        /// the property from the argument. Unqualified uses below refer to the parameter, which is
        /// the same collection object.
        /// </summary>
        public MainRibbonBar(ObservableCollection<DataFile> RecentlyOpenedDataFiles, ObservableCollection<Project> RecentlyOpenedProjects, ObservableCollection<DirectoryInfo> RecentlyOpenedFolders, SolidColorBrush DefaultColor)
        {
            // SetCommands must run before the Worker and DataManager subscriptions at the end.
            // Their handlers call RaiseCanExecuteChanged on these command properties and would
            // fail on nulls if an event came first.
            SetCommands();  // set the commands
            CheckInstallEnvironment();  // 3RD PARTY APPS OPTION

            // The menu lists must exist before the Reset calls below, because the handlers clear
            // and fill them.
            OpenFilesSource = new ObservableCollection<RibbonMenuItemVM>();
            OpenFoldersSource = new ObservableCollection<RibbonMenuItemVM>();
            this.RecentlyOpenedDataFiles = RecentlyOpenedDataFiles;
            this.RecentlyOpenedFolders = RecentlyOpenedFolders;
            this.RecentlyOpenedProjects = RecentlyOpenedProjects;
            this.DefaultColor = DefaultColor;

            // The properties are assigned before the handlers run, because the Reset branch
            // enumerates the properties rather than the event sender.
            RecentlyOpenedDataFiles.CollectionChanged += RecentlyOpenedDataFiles_CollectionChanged;
            // A synthetic Reset event reuses the handler's rebuild path to fill the menu from
            // items already in the collection. Later Add, Remove and Move events then apply to a
            // list that is index-aligned with the collection.
            RecentlyOpenedDataFiles_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            RecentlyOpenedFolders.CollectionChanged += RecentlyOpenedFolders_CollectionChanged;
            RecentlyOpenedFolders_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            // Subscribes to long-lived singletons and never unsubscribes, so those objects keep
            // this ribbon alive and keep calling into it.
            CoreVM.Instance.DataManager.PropertyChanged += DataManager_PropertyChanged;
            CoreVM.Instance.Worker.PropertyChanged += Worker_PropertyChanged;
        }
        /// <summary>
        /// Chooses whether third-party features are hidden. With a debugger attached they always
        /// show. Otherwise they are hidden only when App.CommercialVersion is true.
        /// </summary>
        private void CheckInstallEnvironment()
        {
            if (Debugger.IsAttached)
                HideThirdParty = false;
            else if (App.CommercialVersion)
                HideThirdParty = true;
            else
                HideThirdParty = false;
        }
        /// <summary>
        /// Applies each change to RecentlyOpenedFolders to OpenFoldersSource at the same indices,
        /// so both lists stay the same length and order. Replace throws NotSupportedException, so
        /// the source collection must not replace items in place.
        /// </summary>
        private void RecentlyOpenedFolders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items are inserted in reverse at the same starting index, so they end up in
                    // their original order. For example, with NewItems [A, B] at index 0, B goes
                    // in first and then A is inserted before it, giving [A, B].
                    for (int index = e.NewItems.Count - 1; index >= 0; --index)
                    {
                        DirectoryInfo DirInfo = (DirectoryInfo)e.NewItems[index];
                        // Each menu item gets its own command bound to this DirectoryInfo, so
                        // clicking it opens that folder regardless of the command parameter.
                        OpenFoldersSource.Insert(e.NewStartingIndex, new RibbonMenuItemVM
                        (
                            ImageProvider.GetAbsoluteUrl("/Resources/NodeIcons/FolderClosed.png", App.AssemblyName),
                            DirInfo.Name,
                            GetOpenRecentFolderCommand(DirInfo),
                            DirInfo.FullName
                        ));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removing at OldStartingIndex once per old item deletes a contiguous block,
                    // because each removal shifts the next item down to the same index. Removing 2
                    // items at index 3 removes index 3 twice.
                    for (int index = e.OldItems.Count - 1; index >= 0; --index)
                    {
                        OpenFoldersSource.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Move shifts a single item; a multi-item Move event would move only the first
                    // position.
                    OpenFoldersSource.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    throw new NotSupportedException();
                // Rebuilds the whole menu from the current collection contents, which is also the
                // path the constructor uses for the initial fill.
                case NotifyCollectionChangedAction.Reset:
                    OpenFoldersSource.Clear();
                    foreach (DirectoryInfo dirInfo in RecentlyOpenedFolders)
                    {
                        OpenFoldersSource.Add(new RibbonMenuItemVM
                        (
                            ImageProvider.GetAbsoluteUrl("/Resources/NodeIcons/FolderClosed.png", App.AssemblyName),
                            dirInfo.Name,
                            GetOpenRecentFolderCommand(dirInfo),
                            dirInfo.FullName
                        ));
                    }
                    break;
            }
        }
        /// <summary>
        /// Captures DirInfo in the closure and forwards its full path to the shared OpenCommand.
        /// The command's own parameter is ignored.
        /// </summary>
        private DelegateCommand<object> GetOpenRecentFolderCommand(DirectoryInfo DirInfo)
        {
            return new DelegateCommand<object>((Parameter) =>
            {
                OpenCommand.Execute(DirInfo.FullName);
            });
        }
        /// <summary>
        /// Same index-mirroring scheme as the folder handler, applied to RecentlyOpenedDataFiles
        /// and OpenFilesSource. Replace throws NotSupportedException here as well.
        /// </summary>
        private void RecentlyOpenedDataFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int index = e.NewItems.Count - 1; index >= 0; --index)
                    {
                        DataFile DataFile = (DataFile)e.NewItems[index];
                        // Added items use the fixed DynamicImages.SASFileIcon, while the Reset
                        // branch below picks each icon with DynamicImages.GetImage(dataFile).
                        OpenFilesSource.Insert(e.NewStartingIndex, new RibbonMenuItemVM
                        (
                            DynamicImages.SASFileIcon,
                            DataFile.Name,
                            GetOpenRecentDataFileCommand(DataFile),
                            DataFile.Location
                        ));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int index = e.OldItems.Count - 1; index >= 0; --index)
                    {
                        OpenFilesSource.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    OpenFilesSource.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    throw new NotSupportedException();
                case NotifyCollectionChangedAction.Reset:
                    OpenFilesSource.Clear();
                    foreach (DataFile dataFile in RecentlyOpenedDataFiles)
                    {
                        OpenFilesSource.Add(new RibbonMenuItemVM
                        (
                            DynamicImages.GetImage(dataFile),
                            dataFile.Name,
                            GetOpenRecentDataFileCommand(dataFile),
                            dataFile.Location
                        ));
                    }
                    break;
            }
        }
        /// <summary>
        /// Builds the click action for one recent data file. If the entry already holds datasets,
        /// it opens the object returned by DataFile.Copy() instead of the list entry itself. If
        /// not, it re-imports from disk, or offers to drop the entry when the file is gone.
        /// </summary>
        private DelegateCommand<object> GetOpenRecentDataFileCommand(DataFile DataFile)
        {
            return new DelegateCommand<object>((Parameter) =>
            {
                // A null or empty Datasets collection both fall through to the disk path below.
                if (DataFile.Datasets != null && DataFile.Datasets.Count > 0)
                {
                    CoreVM.Instance.OpenDataFile(DataFile.Copy(), true, true);
                }
                else
                {
                    // A null Location is checked first, so File.Exists is never called with null
                    // for that case.
                    if (DataFile.Location == null || !File.Exists(DataFile.Location))
                    {
                        // A return of 0 is taken as the first button, "Yes". Any other result,
                        // including "No", leaves the entry in the list.
                        int ret = MessageDialog.Show("Unable to locate file", null, "Data file could not be located.  Remove from list?", MessageDialogIcon.Question, "Yes", "No");
                        if (ret == 0)
                            RecentlyOpenedDataFiles.Remove(DataFile);
                    }
                    else
                        CoreVM.Instance.ImportFiles(new string[] { DataFile.Location });
                }
            });
        }
        /// <summary>
        /// Shared commands come from StaticCommands, and the rest are created here. Many of the
        /// created commands have CanExecute predicates that read CoreVM and MainWindowVM state
        /// every time they are queried.
        /// </summary>
        private void SetCommands()
        {
            OpenCommand = StaticCommands.OpenFileCommand;
            OpenFromSASLibraryCommand = StaticCommands.OpenFileFromSASLibraryCommand;
            BrowseProjectCommand = StaticCommands.OpenProjectCommand;
            FilterCommand = StaticCommands.FilterCommand;
            SaveCommand = StaticCommands.SaveCommand;  // save command
            SaveAsCommand = StaticCommands.SaveAsCommand; // save as
            AutoGroupCommand = StaticCommands.AutoGroupCommand;
            UngroupAllCommand = StaticCommands.UngroupAllCommand;
            ExitCommand = StaticCommands.ExitCommand;  // exit command
            OptionsCommand = StaticCommands.OptionsCommand;  // open the options window
            AddColumnCommand = StaticCommands.AddColumnCommand; // add new column
            ClearAllFiltersCommand = StaticCommands.ClearAllFiltersCommand; // clear all filters in vdg
            NewProjectCommand = StaticCommands.NewProjectCommand; // new project command
            SignInCommand = StaticCommands.SignInCommand; // sign in command
            NewCellCommentCommand = StaticCommands.NewCellCommentCommand; // new cell comment
            NewColumnCommentCommand = StaticCommands.NewColumnCommentCommand; // new column comment
            DefaultColorCellCommand = StaticCommands.DefaultColorCellCommand; // default color
            ChangeColorCommand = StaticCommands.ChangeColorCommand;
            ToggleIsHighlightCommand = StaticCommands.ToggleIsHighlightCommand;
            ClearColorCommand = StaticCommands.ClearColorCommand;
            // Enabled only while the worker is Idle, so a project cannot be imported while other
            // work runs. Worker_PropertyChanged re-queries this when Status changes.
            OpenRecentProjectCommand = new DelegateCommand<Project>((Parameter) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Parameter) =>
            {
                // A missing or null project path offers removal from RecentlyOpenedProjects, which
                // is the caller's shared collection. A return of 0 is taken as "Yes".
                if (Parameter.Location == null || !File.Exists(Parameter.Location))
                {
                    int ret = MessageDialog.Show("Unable to locate file", null, "Project file could not be located.  Remove from list?", MessageDialogIcon.Question, "Yes", "No");
                    if (ret == 0)
                        RecentlyOpenedProjects.Remove(Parameter);
                }
                else
                {
                    // Closes the drop-down before starting the import.
                    IsDropDownVisible = false;
                    CoreVM.Instance.ImportProject(Parameter.Location);
                }
            });
            // CanExecute requires an Idle worker and a DatasetTabItemVM as the selected tab.
            // Execute relies on that check for its hard cast, and the cast throws if Execute is
            // called while a different tab is selected.
            FindCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                DatasetTabItemVM SelectedItem = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
                // Toggles visibility, so repeated clicks alternate between showing and hiding the
                // selected grid's search bar.
                SelectedItem.DataGridVM.IsSearchBarVisible = !SelectedItem.DataGridVM.IsSearchBarVisible;
            });
            ViewInExcelCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                DatasetTabItemVM SelectedItem = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;

                // CanOpen is checked before any dataset work, so a failed check shows the error
                // and exports nothing.
                ExcelViewer viewer = new ExcelViewer();
                if (!viewer.CanOpen())
                {
                    MessageDialog.Show("Error", null, "Unable to open excel.  Make sure that the application is installed.", "OK");
                    return;
                }
                // HiddenVariables is cleared and Variables replaced on the object Copy() returns,
                // not on the grid's own Dataset. The exported variables are those of the grid's
                // current View, as produced by ToDataset.
                Dataset Dataset = SelectedItem.DataGridVM.Dataset.Copy();
                Dataset.HiddenVariables.Clear();
                Dataset.Variables = SelectedItem.DataGridVM.View.ToDataset().Variables;
                viewer.OpenView(Dataset);
            });
            // Requires a selected dataset tab but does not read it. The dataset passed on comes
            // from the status bar text instead.
            OpenInLINQPadCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                DatasetTabItemVM SelectedItem = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
                string associatedDataset = null;
                // Prefers SideText. Otherwise it strips "Loading " from Text, so "Loading
                // demo.sas7bdat" becomes "demo.sas7bdat". Replace removes every occurrence of that
                // prefix, not just a leading one.
                if (!string.IsNullOrEmpty(MainWindowVM.Instance.StatusBarVM.SideText))
                    associatedDataset = MainWindowVM.Instance.StatusBarVM.SideText;
                else
                    associatedDataset = MainWindowVM.Instance.StatusBarVM.Text.Replace("Loading ", "");
                CsSQL.ConvertSASDatasetToSQLiteTableOpenLINQPad(associatedDataset);
            });
            // Unlike the single-dataset version, this one needs only an Idle worker, so it is
            // available with no dataset tab selected.
            OpenLibraryInLINQPadCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                DatasetTabItemVM SelectedItem = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
                string currentVisibleFile = MainWindowVM.Instance.StatusBarVM.SideText;
                // Passes the folder of the file named in SideText, or an empty string when
                // SideText is null or empty. Path.GetDirectoryName of "lib/a.sas7bdat" gives
                // "lib".
                CsSQL.ConvertSasLibraryToSQLiteDatabaseOpenLINQPad(string.IsNullOrEmpty(currentVisibleFile) ? "" : Path.GetDirectoryName(currentVisibleFile));

            });
            // Same guard and dataset preparation as ViewInExcelCommand, but it shows a help image
            // first and then calls OpenPivot instead of OpenView.
            OpenPivotTable = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                DatasetTabItemVM SelectedItem = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;

                ExcelViewer viewer = new ExcelViewer();
                if (!viewer.CanOpen())
                {
                    MessageDialog.Show("Error", null, "Unable to open excel.  Make sure that the application is installed.", "OK");
                    return;
                }
                // Shown only after CanOpen succeeds, so the help image does not appear when the
                // export cannot run.
                ImageViewer.Show("How to Use Pivot Tables", "/Data_Viewer;component/Resources/General/pivothelp.png");
                Dataset Dataset = SelectedItem.DataGridVM.Dataset.Copy();
                Dataset.HiddenVariables.Clear();
                Dataset.Variables = SelectedItem.DataGridVM.View.ToDataset().Variables;
                viewer.OpenPivot(Dataset);
            });
            ChartingCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                // Premium is true when PremiumExpiration is later than now, or in any build where
                // App.CommercialVersion is false. For example, a commercial build with an
                // expiration that has passed gives false.
                bool isPremium = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion ? true : false;

                bool continueExecution = true;
                // Non-premium users get a three-button choice. Button 0 opens the pricing page and
                // stops, button 1 continues, and button 2 cancels.
                if (!isPremium)
                {
                    // non-premium users
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Run through Dispatcher.Invoke, which blocks until the dialog closes, so
                        // continueExecution is final before it is checked below.
                        int ret = MessageDialog.Show("Info", null, "The free version of Datasly will show a text overlay on your charts.", "Learn more", "Continue", "Cancel");
                        if (ret == 0)
                        {
                            Process.Start("https://www.vendor.example/pricing");
                            continueExecution = false;
                        }
                        if (ret == 1)
                        {
                            //nothing
                        }
                        if (ret == 2)
                        {
                            continueExecution = false;
                        }
                    }));
                }
                // Returns before the chart is created when the user picked the pricing page or
                // Cancel.
                if (!continueExecution)
                    return;

                // isPremium is passed to Chart's constructor, so the chart window receives the
                // same value computed above.
                Chart newGraph = new Chart(isPremium);
                newGraph.Owner = Application.Current.MainWindow;
                newGraph.Show();
            });
            // Unlike most commands here, this one does not check the worker's Status.
            // Worker_PropertyChanged does not re-query it.
            ShowHideAutoFilterRow = new DelegateCommand<object>((Parameter) => { return MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM != null; },
            (Parameter) =>
            {
                DatasetTabItemVM dtiVM = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
                // Execute repeats the type check with "as", so an Execute call on a non-dataset
                // tab does nothing instead of throwing.
                if (dtiVM != null)
                    dtiVM.DataGridVM.IsFilterRowVisible = !dtiVM.DataGridVM.IsFilterRowVisible;
            });
            // Enabled only when the data manager has an UndoAction and the worker is Idle.
            // DataManager_PropertyChanged re-queries it when CurrentIndex changes, and
            // Worker_PropertyChanged when Status changes. RedoCommand below follows the same rules
            // with RedoAction.
            UndoCommand = new DelegateCommand<object>((Parameter) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && CoreVM.Instance.DataManager.UndoAction != null; },
            (Parameter) =>
            {
                CoreVM.Instance.DataManager.Undo();
            });
            RedoCommand = new DelegateCommand<object>((Parameter) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && CoreVM.Instance.DataManager.RedoAction != null; },
            (Parameter) =>
            {
                CoreVM.Instance.DataManager.Redo();
            });
            // Needs a selected dataset tab to be enabled, but Execute passes only the chosen file
            // path to SingleCompareWindow.
            CompareSingleCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                string filepath = null;
                // The dialog comes from Windows Forms, so its result is compared with
                // System.Windows.Forms.DialogResult.OK and not with a WPF result.
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Filter = "Dataset Files (*.sas7bdat)|*.sas7bdat";
                ofd.Title = "Select a Dataset file to compare to the current Dataset";
                ofd.FilterIndex = 1;
                ofd.Multiselect = false;
                // Cancelling the dialog opens no window. The Title set inside the block runs after
                // the dialog has already closed.
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ofd.Title = "Select a dataset to compare with the current dataset";
                    filepath = ofd.FileName;
                    SingleCompareWindow Single = new SingleCompareWindow(filepath);
                    Single.Owner = Application.Current.MainWindow;
                    Single.Show();
                }
            });
            // Opens a modeless comparison window owned by the main window, so it stays above the
            // main window and closes with it.
            CompareBulkCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                CompareWindows All = new CompareWindows();
                All.Owner = Application.Current.MainWindow;
                All.Show();
            });
            // The window is shown first, then the shared SQLExecuterVM is initialized on the first
            // run only. Later runs reuse its existing state.
            SQLExecuteCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; }, 
            (Param) =>
            {
                Views.Windows.SQL.SQLExecuterWindow Querier = new Views.Windows.SQL.SQLExecuterWindow();
                Querier.Show();
                if (!MainWindowVM.Instance.SQLExecuterVM.Initialized)
                    MainWindowVM.Instance.SQLExecuterVM.Initialize();
            });
            // Saves through the main data-view pane's tree view model. The dataset-tab guard only
            // enables the command and is not otherwise used.
            SaveDataViewCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM; },
            (Param) =>
            {
                DataViewTreeVM DataView = MainWindowVM.Instance.MainDataViewPaneVM.InnerDataContext;
                DataView.SaveView();
            });
            // Shown with ShowDialog, so it blocks the ribbon until the window closes, as does
            // FeedbackCommand below.
            AboutCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                Views.Windows.AboutWindow About = new Views.Windows.AboutWindow();
                About.Owner = Application.Current.MainWindow;
                About.ShowDialog();
            });
            UserGuideCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                // The embedded guide is written to a fixed name in the temp folder. WriteAllBytes
                // overwrites any existing copy each time, and Process.Start opens it with the
                // system's handler for the file type.
                string path = Path.GetTempPath() + "Datasly_User_Guide.pdf";
                try
                {
                    // The bare catch covers both a write failure (for example a locked file) and a
                    // failed launch, reporting either with the same message.
                    File.WriteAllBytes(path, Data_Viewer.Properties.Resources.Datasly_User_Guide);
                    Process.Start(path);
                }
                catch
                {
                    MessageDialog.Show("Error", null, "Unable to open Datasly User Guide.", "OK");
                }
            });
            FeedbackCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                Views.Windows.FeedbackWindow About = new Views.Windows.FeedbackWindow();
                About.Owner = Application.Current.MainWindow;
                About.ShowDialog();
            });
            // The announcement runs on a new thread set to STA before it starts, because WPF UI
            // must run on an STA thread. ShowAnnouncement(true) executes there, so it does not
            // block the UI thread.
            AnnouncementCommand = new DelegateCommand<object>((Param) => { return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle; },
            (Param) =>
            {
                Thread newWindowThread = new Thread(new ThreadStart(() =>
                {
                    Web.AnnoucnementFunctions.ShowAnnouncement(true);
                }));
                newWindowThread.SetApartmentState(ApartmentState.STA);
                newWindowThread.Start();
            });
            // Always enabled and never re-queried, because it only switches which pane the main
            // window shows. ReviewColorsCommand below works the same way.
            ReviewCommentsCommand = new DelegateCommand<object>((Param) => { return true; },
            (Param) =>
            {
                MainWindowVM.Instance.ShowConversationViewPane();
            });
            ReviewColorsCommand = new DelegateCommand<object>((Param) => { return true; },
            (Param) =>
            {
                MainWindowVM.Instance.ShowColorsViewPane();
            });
        }
        /// <summary>
        /// The data manager may raise this off the UI thread. Dispatcher.Invoke runs the refresh
        /// synchronously on the dispatcher so the bound Undo and Redo buttons update there.
        /// </summary>
        private void DataManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Only CurrentIndex changes trigger a refresh, since that is the index that makes
                // UndoAction and RedoAction available or unavailable.
                if (e.PropertyName.Equals("CurrentIndex"))
                {
                    UndoCommand.RaiseCanExecuteChanged(sender, e);
                    RedoCommand.RaiseCanExecuteChanged(sender, e);
                }
            }));
        }
        /// <summary>
        /// When the worker's Status changes, every command whose CanExecute reads that status is
        /// re-queried so ribbon buttons enable or disable with Idle. Commands not listed here are
        /// not refreshed by this handler.
        /// </summary>
        private void Worker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status"))
            {
                // Queued with BeginInvoke, so the worker thread does not wait on the UI thread.
                // The buttons can update slightly after the status change.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FindCommand.RaiseCanExecuteChanged(sender, e);
                    ViewInExcelCommand.RaiseCanExecuteChanged(sender, e);
                    OpenInLINQPadCommand.RaiseCanExecuteChanged(sender, e);
                    OpenLibraryInLINQPadCommand.RaiseCanExecuteChanged(sender, e);
                    OpenPivotTable.RaiseCanExecuteChanged(sender, e);
                    ChartingCommand.RaiseCanExecuteChanged(sender, e);
                    CompareSingleCommand.RaiseCanExecuteChanged(sender, e);
                    CompareBulkCommand.RaiseCanExecuteChanged(sender, e);
                    UndoCommand.RaiseCanExecuteChanged(sender, e);
                    RedoCommand.RaiseCanExecuteChanged(sender, e);
                    OpenRecentProjectCommand.RaiseCanExecuteChanged(sender, e);
                    AboutCommand.RaiseCanExecuteChanged(sender, e);
                    SQLExecuteCommand.RaiseCanExecuteChanged(sender, e);
                    SaveDataViewCommand.RaiseCanExecuteChanged(sender, e);
                    UserGuideCommand.RaiseCanExecuteChanged(sender, e);
                    AnnouncementCommand.RaiseCanExecuteChanged(sender, e);
                }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising when no listener is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
