/*
 * Acts as the single view model behind the main window: it builds the status bar, title, glow,
 * message bar, account, SQL executer and ribbon, then keeps them in step with the rest of the app.
 * It listens to three sources: imports raised by CoreVM, project changes on the data manager, and
 * tab selection on the tab control. Each of these refreshes the explorer panes, the status bar
 * side text, the title and the enabled state of the ribbon and data commands. The tab control and
 * all dock pane view models are assigned from outside after construction and must be in place
 * before the handlers and the Show methods run. It also accepts dropped files, applies one docking
 * rule and shows stacked pop-up notifications.
 */
using CommonWPF;
using CommonWPF.Commands;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataManagement;
using Data_Viewer.Views.Windows;
using DockableWindows;
using Microsoft.Win32;
using Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.Commands;
using Data_Viewer.Models;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Panels;
using Data_Viewer.ViewModels.RibbonBars;
using Data_Viewer.ViewModels.Messages;

using Common.Workers;
using CommonWPF.Extensions;
using System.Windows.Threading;
using Data_Viewer.Models.Event;
using Data_Viewer.NotificationsService;

namespace Data_Viewer.ViewModels.Windows
{
    public class MainWindowVM : INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Backing field for Title; the setter raises PropertyChanged on each assignment, even when
        /// the value is unchanged.
        /// </summary>
        private string _title;
        /// <summary>
        /// Backing field for TabControlVM; its setter keeps exactly one SelectedItem subscription
        /// on whichever tab control is current.
        /// </summary>
        private ProjectTabControlVM _tabControlVM;
        private LanririoAccount _lanririoAccount;

        // Singleton instance
        private static MainWindowVM _instance;

        #endregion

        #region Properties

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        #region Commands

        public ICommand DropFilesCommand { get; protected set; }
        public ICommand PreDockCommand { get; protected set; }

        #endregion

        #region Message Bar

        public MessageBarVM MessageBar { get; private set; }

        #endregion

        #region Docking Variables

        public DockPanelVM LeftWindowDockPanelVM { get; set; }
        public DockPanelVM RightWindowDockPanelVM { get; set; }

        #endregion

        #region Tab Control

        public ProjectTabControlVM TabControlVM
        {
            get { return _tabControlVM; }
            // Unhooks the old tab control before hooking the new one, so a replaced control no
            // longer drives pane, title or command updates, and assigning null simply detaches.
            set { if (_tabControlVM != null) { _tabControlVM.PropertyChanged -= TabControlPropertyChanged; } _tabControlVM = value; if (_tabControlVM != null) { _tabControlVM.PropertyChanged += TabControlPropertyChanged; } OnPropertyChanged("TabControlVM"); }
        }

        #endregion

        #region Ribbon Bar

        public MainRibbonBar RibbonBarVM { get; protected set; }

        #endregion

        #region Status Bar

        public StatusBarVM StatusBarVM { get; protected set; }

        #endregion

        #region Title

        public TitleVM TitleVM { get; protected set; }

        #endregion

        #region Window Glow VM

        public WindowGlowVM WindowGlowVM { get; protected set; }

        #endregion

        #region Dock panels

        public DatasetExplorerPanelVM MainDatasetExplorerPanelVM { get; set; }
        public ProjectExplorerPanelVM MainProjectExplorerPanelVM { get; set; }
        public DerivedExplorerPaneVM MainDerivedExplorerPaneVM { get; set; }
        public DataViewExplorerPaneVM MainDataViewPaneVM { get; set; }
        public ConversationExplorerPanelVM MainConversationPaneVM { get; set; }
        public ColorsExplorerPanelVM MainColorsPaneVM { get; set; }

        #endregion

        public LanririoAccount LanririoAccount
        {
            get { return this._lanririoAccount; }
            set { this._lanririoAccount = value; this.OnPropertyChanged(nameof(LanririoAccount)); }
        }

        /// <summary>
        /// Exposes the very same account object as LanririoAccount, so both bindings see one
        /// instance and one change notification.
        /// </summary>
        public LanririoAccount DataslyAccount => LanririoAccount;

        public SQLExecuterVM SQLExecuterVM { get; protected set; }

        #endregion

        #region Singleton Instance

        /// <summary>
        /// Lazily creates the one instance on first access; the constructor is private, so every
        /// other part of the app reaches this object only through this property.
        /// </summary>
        public static MainWindowVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainWindowVM();
                }

                return _instance;
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Commands
        ICommand _openAccountCommand;
        /// <summary>
        /// The command is built on first read and cached, so every binding shares one command
        /// object that opens the sign-in dialog.
        /// </summary>
        public ICommand OpenAccountCommand
        {
            get
            {
                if (this._openAccountCommand == null)
                {
                    this._openAccountCommand = new ExecuteCommands(x => OpenAccount(), true);
                }
                return this._openAccountCommand;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Needs CoreVM.Instance to be ready, because its worker, data manager, event aggregator
        /// and recent-file lists are read here, and its events are subscribed for the life of the
        /// app.
        /// </summary>
        private MainWindowVM()
        {
            // Dropping is allowed only when CanDropFile accepts the dragged data; DropFile then
            // hands the paths to CoreVM for import.
            this.DropFilesCommand = new DelegateCommand<DragEventArgs>((x) => CanDropFile(x), (x) => DropFile(x));

            this.PreDockCommand = new DelegateCommand<DataObject>((x) => this.DockPanel_PreDock(x));

            // The status bar and title share CoreVM's worker, so work queued by SetSelectedTab is
            // reflected in both.
            this.StatusBarVM = new StatusBarVM(CoreVM.Instance.Worker);
            this.WindowGlowVM = new WindowGlowVM(Colors.Black, SystemColors.HighlightColor);
            // Init message bar
            this.MessageBar = new MessageBarVM();
            this.TitleVM = new TitleVM(CoreVM.Instance.Worker);
            
            this.LanririoAccount = new LanririoAccount();
            this.SQLExecuterVM = new SQLExecuterVM(EventInstance.EventAggregator);
            // Events
            CoreVM.Instance.DatafilesImported += CoreVM_DatafilesImported;
            
            // Project changes on the data manager reach DataManagerPropertyChanged, which pushes
            // the new project to the explorer panes and the tab control.
            CoreVM.Instance.DataManager.PropertyChanged += DataManagerPropertyChanged;

            // Default color
            if (Properties.Settings.Default.DefaultColor != string.Empty)
            {
                // Convert color back
                SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Properties.Settings.Default.DefaultColor);

                // A non-empty saved colour string is parsed into a brush that tints the ribbon; an
                // empty setting or a null result falls back to a white ribbon brush.
                if(color != null)
                {
                    // Set color
                    SolidColorBrush brush = (SolidColorBrush)new BrushConverter().ConvertFromString(Properties.Settings.Default.DefaultColor);
                    this.RibbonBarVM = new MainRibbonBar(CoreVM.Instance.RecentlyOpenedDataFiles, CoreVM.Instance.RecentlyOpenedProjects, CoreVM.Instance.RecentlyOpenedFolders, brush);

                    
                }
                else
                    // Default ribbon bar
                    this.RibbonBarVM = new MainRibbonBar(CoreVM.Instance.RecentlyOpenedDataFiles, CoreVM.Instance.RecentlyOpenedProjects, CoreVM.Instance.RecentlyOpenedFolders, new SolidColorBrush(Brushes.White.Color));
            }
            else
                // Default ribbon bar
                this.RibbonBarVM = new MainRibbonBar(CoreVM.Instance.RecentlyOpenedDataFiles, CoreVM.Instance.RecentlyOpenedProjects, CoreVM.Instance.RecentlyOpenedFolders, new SolidColorBrush(Brushes.White.Color));



        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Checks the dropped paths by extension. A project file is accepted only when it is the
        /// sole item, and any other file needs a registered reader for its extension.
        /// </summary>
        private bool CanDropFile(DragEventArgs args)
        {
            // Get files
            string[] files = (string[])args.Data.GetData(DataFormats.FileDrop);
            // Nothing to import when the drag carries no file list or an empty one.
            if (files == null || files.Length == 0)
            {
                return false;
            }
            else
            {
                // Check all dropped files
                for (int i = 0; i < files.Length; i++)
                {
                    // Get extension
                    string extension = new FileInfo(files[i]).Extension;

                    // Check if we can import
                    if (extension.Equals(".dvproj"))
                    {
                        // Only 1 file can be dropped at a time
                        if (files.Length != 1)
                        {
                            // A project file dropped together with other files is refused, for
                            // example a project file plus a data file.
                            return false;
                        }
                        else
                        {
                            // The loop returns at the first project file, so any paths after it
                            // are not checked.
                            return true;
                        }
                    }
                    else
                    {
                        // Check for valid file type
                        DataFileIO reader = CoreVM.Instance.DataManager.FileReaders.FirstOrDefault(r => r.CanReadFile(extension));

                        if (reader == null)
                        {
                            // One unreadable file rejects the whole drop.
                            return false;
                        }
                    }

                }


                // Every path had a reader, so the whole batch can be imported.
                return true;
            }
        }

        /// <summary>
        /// Runs only after CanDropFile approved the same drag data, so the file list is known to be
        /// non-empty here.
        /// </summary>
        private void DropFile(DragEventArgs args)
        {
            // Get files
            string[] files = (string[])args.Data.GetData(DataFormats.FileDrop);

            // Import!
            CoreVM.Instance.ImportFiles(files);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Opens the sign-in window modally, owned by the main window, and blocks until it closes.
        /// </summary>
        public void OpenAccount()
        {
            SignIn signIn = new SignIn();
            signIn.Owner = Application.Current.MainWindow;
            signIn.ShowDialog();            
        }

        /// <summary>
        /// Opens a dataset tab
        /// </summary>
        /// <param name="Dataset">The dataset to open</param>
        /// <param name="Index">The index to open the tab at (if -1, opens a new tab at the end</param>
        public void OpenDatasetTab(Dataset Dataset, int Index = -1)
        {
                // Queues the work on the UI dispatcher without waiting, so the tab is added later
                // even when this is called from a worker thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Check index
                    if (Index == -1)
                    {
                        // An index of -1 is resolved inside the queued action, so it counts the
                        // tabs present when the action runs and appends at the end.
                        Index = this.TabControlVM.TabItems.Count;
                    }

                    // Create tab
                    DatasetTabItemVM tab = new DatasetTabItemVM(Dataset.Name, new DataGridVM(Dataset, true));

                    // Add tab
                    this.TabControlVM.TabItems.Insert(Index, tab);

                    // Select if first
                    if (this.TabControlVM.TabItems.Count == 1)
                    {
                        // Only the sole tab is selected automatically; later tabs are added
                        // without changing the current selection.
                        this.SetSelectedTab(tab, $"Finishing loading dataset {Dataset.Name}...");
                    }

                    // References
                    this.MainProjectExplorerPanelVM.InnerDataContext.UpdateTabReferences();

                    // Show detail pane
                    ShowDatasetPane();
                }), new object[0]);
        }

        /// <summary>
        /// An empty or null status selects the tab at once; any other text routes the selection
        /// through CoreVM's worker so the status is shown as busy while it happens.
        /// </summary>
        public void SetSelectedTab(TabItemVM Tab, String Status)
        {
            if (String.IsNullOrEmpty(Status))
            {
                MainWindowVM.Instance.TabControlVM.SelectedItem = Tab;
            }
            else
            {
                // The selection is wrapped as busy work so the status text stays visible while the
                // selected dataset grid finishes loading.
                Work work = new Work(Status, WorkStatus.Busy, () =>
                {
                    MainWindowVM.Instance.TabControlVM.SelectedItem = Tab;
                });

                CoreVM.Instance.Worker.DoWork(work);
            }
        }

        /// <summary>
        /// Reacts only to SelectedItem changes and fans each change out to the panes, the status
        /// side text, the title and command enablement.
        /// </summary>
        private void TabControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(ProjectTabControlVM.SelectedItem)))
            {
                // Dataset panel
                if (MainDatasetExplorerPanelVM != null)
                {
                    // A dataset tab shares its grid's dataset with the dataset, conversation and
                    // colours panes.
                    if (this.TabControlVM.SelectedItem is DatasetTabItemVM)
                    {
                        // Get
                        Dataset ds = ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset;

                        // Set
                        this.MainDatasetExplorerPanelVM.InnerDataContext.Dataset = ds;
                        this.MainConversationPaneVM.InnerDataContext.Dataset = ds;
                        this.MainColorsPaneVM.InnerDataContext.Dataset = ds;
                    }
                    else if (this.TabControlVM.SelectedItem == null)
                    {
                        // Clearing the selection clears all three panes; a selected tab that is
                        // not a dataset tab leaves them showing the previous dataset.
                        this.MainDatasetExplorerPanelVM.InnerDataContext.Dataset = null;
                        this.MainConversationPaneVM.InnerDataContext.Dataset = null;
                        this.MainColorsPaneVM.InnerDataContext.Dataset = null;
                    }
                }

                // Update status bar text and title
                this.UpdateStatusSideText();
                // Both refreshes read the newly selected tab, so they must run after the selection
                // has changed.
                this.UpdateTitle();

                // Update DelegateCommands
                StaticCommands.FilterCommand.RaiseCanExecuteChanged(sender, e);
                // Each of these commands depends on the current tab, so their CanExecute is
                // re-queried and the ribbon buttons enable or disable to match.
                StaticCommands.AutoGroupCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.UngroupAllCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.AddColumnCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.ClearAllFiltersCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.SaveCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.SaveAsCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.NewCellCommentCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.NewColumnCommentCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.DefaultColorCellCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.ChangeColorCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.ToggleIsHighlightCommand.RaiseCanExecuteChanged(sender, e);
                DataCommands.FormatAllCommand.RaiseCanExecuteChanged(sender, e);
                DataCommands.UnformatAllCommand.RaiseCanExecuteChanged(sender, e);
                StaticCommands.ClearColorCommand.RaiseCanExecuteChanged(sender, e);
                RibbonBarVM.FindCommand.RaiseCanExecuteChanged(sender, e);
                RibbonBarVM.ViewInExcelCommand.RaiseCanExecuteChanged(sender, e);
                RibbonBarVM.ShowHideAutoFilterRow.RaiseCanExecuteChanged(sender, e);
                RibbonBarVM.CompareSingleCommand.RaiseCanExecuteChanged(sender, e);
                RibbonBarVM.CompareBulkCommand.RaiseCanExecuteChanged(sender, e);
            }
        }

        /// <summary>
        /// Picks the side text by priority: the project location, then the selected dataset's
        /// stored location, then the dataset name, and otherwise null.
        /// </summary>
        private void UpdateStatusSideText()
        {
            // First check project
            if (CoreVM.Instance.DataManager.Project != null && !String.IsNullOrEmpty(CoreVM.Instance.DataManager.Project.Location))
            {
                // An open project with a location wins over any tab, for example a project path is
                // shown even while a dataset tab is selected.
                this.StatusBarVM.SideText = CoreVM.Instance.DataManager.Project.Location;
            }
            else
            {
                if (this.TabControlVM.SelectedItem != null)
                {
                    // Dataset
                    if (this.TabControlVM.SelectedItem is DatasetTabItemVM)
                    {
                        Dataset ds = ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset;

                        // Write location is first priority
                        if (ds != null && ds.ID != null && !String.IsNullOrEmpty(ds.ID.Location))
                        {
                            // A dataset that carries a stored location shows that path in the
                            // status bar.
                            this.StatusBarVM.SideText = ds.ID.Location;
                        }
                        else
                        {
                            // A dataset with no ID or an empty location falls back to its name.
                            this.StatusBarVM.SideText = ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset.Name;
                        }
                    }
                    else
                    {
                        // Tabs that are not dataset tabs show no side text.
                        this.StatusBarVM.SideText = null;
                    }
                }
                else
                {
                    this.StatusBarVM.SideText = null;
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateStatusSideText but writes the window title, and the dataset branch is
        /// driven by the two title settings.
        /// </summary>
        private void UpdateTitle()
        {
            // First check project
            if (CoreVM.Instance.DataManager.Project != null && !String.IsNullOrEmpty(CoreVM.Instance.DataManager.Project.Location))
            {
                // With a located project the title is the bare project path, without the prefix
                // used for datasets.
                this.TitleVM.DefaultText = CoreVM.Instance.DataManager.Project.Location;
            }
            else
            {
                if (this.TabControlVM.SelectedItem != null)
                {
                    // Dataset
                    if (this.TabControlVM.SelectedItem is DatasetTabItemVM)
                    {
                        Dataset ds = ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset;
                        // The two settings are tested independently. If both are on, the short
                        // form wins because it is written last. If neither is on, the previous
                        // title stays. Example: dataset "Sales" stored at C:\d\sales.csv, short
                        // form → "Lanririo - sales.csv".
                        if (Properties.Settings.Default.TitleTextFull)
                        {
                            // For the full form, the stored location is used whenever an ID
                            // exists, even if that location string is empty; without an ID the
                            // lower-cased dataset name is used.
                            if (ds.ID != null)
                                this.TitleVM.DefaultText = "Lanririo - " + ds.ID.Location;
                            else
                                this.TitleVM.DefaultText = "Lanririo - " + ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset.Name.ToLower();
                        }
                        if (Properties.Settings.Default.TitleTextShort)
                        {
                            // Write location is first priority
                            if (ds.ID != null)
                            {
                                // The short form joins the lower-cased dataset name with the
                                // extension of the stored location, which yields no extension when
                                // the location has none.
                                string extension = Path.GetExtension(ds.ID.Location);
                                this.TitleVM.DefaultText = "Lanririo - " + ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset.Name.ToLower() + extension;
                            }
                            else
                            {
                                this.TitleVM.DefaultText = "Lanririo - " + ((DatasetTabItemVM)this.TabControlVM.SelectedItem).DataGridVM.Dataset.Name.ToLower();
                            }
                        }
                    }
                    else
                    {
                        // With no dataset tab selected, the title falls back to the bare product
                        // name.
                        this.TitleVM.DefaultText = "Lanririo";
                    }
                }
                else
                {
                    this.TitleVM.DefaultText = "Lanririo";
                }
            }
        }

        /// <summary>
        /// Runs after CoreVM imports files; it may open the project pane and selects the tab for
        /// the first dataset of the last imported file.
        /// </summary>
        private void CoreVM_DatafilesImported(DataFile[] Files)
        {
            // Files whose datasets are all format datasets are left out, but every dataset of a
            // kept file is counted. For example, a file with two normal datasets gives a length of
            // 2.
            Dataset[] datasets = Files.Where(df => !df.Datasets.All(ds => ds.IsFormats)).SelectMany(df => df.Datasets).ToArray();

            // Specific case
            if (datasets.Length == 0)
            {
                // The early return also keeps an empty import from indexing the last file below.
                return;
            }

            // Show project pane
            if (datasets.Length > 1)
            {
                // Importing more than one usable dataset opens the project explorer, but only when
                // the auto-show setting is on.
                if (Properties.Settings.Default.AutoShowProjectExplorer)
                {
                    ShowProjectPane();
                }
            }

            //Select the imported tab
            Dataset lastFileFirstDataset = Files[Files.Length - 1].Datasets.FirstOrDefault();
            // Looks for the tab whose grid holds the first dataset of the last file; if that file
            // has no datasets or no tab shows it, nothing is found.
            DatasetTabItemVM tabItemToOpen = this.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(t => lastFileFirstDataset != null && t.DataGridVM.Dataset == lastFileFirstDataset);

            // Re-selecting the tab that is already selected is skipped, so no busy status is shown
            // for a no-op.
            if (tabItemToOpen != null && tabItemToOpen != this.TabControlVM.SelectedItem)
            {
                this.SetSelectedTab(tabItemToOpen, $"Opening dataset {tabItemToOpen.DataGridVM.Dataset.Name}...");
            }
        }

        /// <summary>
        /// Only Project changes matter here; other data manager properties are ignored.
        /// </summary>
        private void DataManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataManager.Project)))
            {
                // Runs synchronously on the UI thread, so the panes and the tab control hold the
                // new project before this handler returns, and the project pane is then shown.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.MainProjectExplorerPanelVM.InnerDataContext.Project = CoreVM.Instance.DataManager.Project;
                    this.MainDerivedExplorerPaneVM.InnerDataContext.Project = CoreVM.Instance.DataManager.Project;
                    this.TabControlVM.Project = CoreVM.Instance.DataManager.Project;
                    ShowProjectPane();
                });
            }
        }
        /// <summary>
        /// Reads the drag data packed by the docking code, and casts it without checks, so each key
        /// must be present with the expected type.
        /// </summary>
        private void DockPanel_PreDock(DataObject Data)
        {
            FrameworkElement sender = (FrameworkElement)Data.GetData("Sender");
            FrameworkElement source = (FrameworkElement)Data.GetData("Source");
            int index = (int)Data.GetData("Index");
            WindowDockIndicatorOverlay.DockLocation dockLoc = (WindowDockIndicatorOverlay.DockLocation)Data.GetData("DockLoc");
            WindowManager.WindowPaneDropArgs args = (WindowManager.WindowPaneDropArgs)Data.GetData("Args");

            // Docking is handled here only when the sender is the right panel, the left panel is
            // empty and the drop targets index 0 on the left; the pane's view model then moves
            // into the left panel and the drop is marked handled.
            if (sender.DataContext != RightWindowDockPanelVM)
            {
            }
            else if (LeftWindowDockPanelVM.Items.Count == 0 && dockLoc == WindowDockIndicatorOverlay.DockLocation.Left && index == 0)
            {
                // Add window
                LeftWindowDockPanelVM.Items.Add(args.WindowPane.DataContext);

                // Set as handled
                args.Handled = true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collects view models of type T from the left panel, from every inner panel of the right
        /// panel, and from detached panes.
        /// </summary>
        public List<T> GetPanesOfType<T>()
        {
            List<T> ret = new List<T>();

            // Add items in window
            ret.AddRange(LeftWindowDockPanelVM.Items.OfType<T>());


            // Each item of the right panel is treated as a nested DockPanelVM, and their items are
            // searched in turn.
            foreach (DockPanelVM panel in RightWindowDockPanelVM.Items)
            {
                ret.AddRange(panel.Items.OfType<T>());
            }

            // And dettached
            ret.AddRange(WindowPane.GetDettachedPanes().Where(dp => dp.DataContext.GetType() == typeof(T)).Select(dp => (T)dp.DataContext));

            // Detached panes are matched on exact type, so a subclass of T is found in docked
            // panels by OfType but not among detached panes.
            return ret;
        }

        /// <summary>
        /// Each Show method returns early when its pane is already visible; otherwise it makes the
        /// pane visible and tells its dock freeze to update all grids.
        /// </summary>
        public void ShowDatasetPane()
        {
            if (MainDatasetExplorerPanelVM.Visibility == Visibility.Visible) return;

            MainDatasetExplorerPanelVM.Visibility = Visibility.Visible;
            MainDatasetExplorerPanelVM.DockPanelFreeze.UpdateAllGrids();
        }

        public void ShowProjectPane()
        {
            if (MainProjectExplorerPanelVM.Visibility == Visibility.Visible) return;

            MainProjectExplorerPanelVM.Visibility = Visibility.Visible;
            MainProjectExplorerPanelVM.DockPanelFreeze.UpdateAllGrids();
        }

        public void ShowDataViewPane()
        {
            if (MainDataViewPaneVM.Visibility == Visibility.Visible) return;

            MainDataViewPaneVM.Visibility = Visibility.Visible;
            MainDataViewPaneVM.DockPanelFreeze.UpdateAllGrids();
        }

        public void ShowConversationViewPane()
        {
            if (MainConversationPaneVM.Visibility == Visibility.Visible) return;

            MainConversationPaneVM.Visibility = Visibility.Visible;
            MainConversationPaneVM.DockPanelFreeze.UpdateAllGrids();
        }

        public void ShowColorsViewPane()
        {
            if (MainColorsPaneVM.Visibility == Visibility.Visible) return;

            MainColorsPaneVM.Visibility = Visibility.Visible;
            MainColorsPaneVM.DockPanelFreeze.UpdateAllGrids();
        }

        /// <summary>
        /// Adds a notification to the main window's notifications stack; the main window must be
        /// the MainWindow type.
        /// </summary>
        public void ShowNotification(BaseNotification Notification)
        {
            // New notifications are inserted at the top, so the stack runs from newest to oldest.
            StackPanel stack = ((MainWindow)Application.Current.MainWindow).NotificationsPanel;

            stack.Children.Insert(0, Notification);

            // At most six are kept; inserting a seventh removes the bottom, oldest entry.
            if (stack.Children.Count > 6)
            {
                stack.Children.RemoveAt(stack.Children.Count - 1);
            }

            // The notification is opened only after it is in the stack.
            Notification.IsOpen = true;
        }

        /// <summary>
        /// Schedules one notification per entry, spaced one second apart: entry 0 after 1 s, entry
        /// 1 after 2 s, and so on.
        /// </summary>
        public void ShowNotifications(NotificationData[] Data)
        {
            for(int i=0; i< Data.Length; ++i)
            {
                // Each entry has its own timer, with an interval of 1000 ms times its position
                // plus one.
                System.Timers.Timer timer = new System.Timers.Timer(1000 * (i + 1));
                // Copies the loop counter, so each callback reads its own entry rather than the
                // counter's final value.
                int index = i;
                // With AutoReset off, each timer fires once.
                timer.AutoReset = false;
                // Elapsed is raised off the UI thread, so the notification is built and shown
                // through the dispatcher at background priority. A Duration of 0 maps to a null
                // TimeSpan.
                timer.Elapsed += delegate {
                    // UI thread
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // Create new notification
                        WebNotification notif = new WebNotification()
                        {
                            Title = Data[index].Title,
                            Description = Data[index].Description,
                            Image = Data[index].Image.ToBitmapSource(),
                            DescriptionFontSize = Data[index].DescriptionFontSize,
                            Background = new SolidColorBrush(Data[index].BackgroundColor.ToColor()),
                            Duration = Data[index].Duration == 0 ? null : new TimeSpan?(TimeSpan.FromSeconds(Data[index].Duration)),
                            Url = Data[index].URL,
                            ImageSize = Data[index].ImageSize,
                            Width = Data[index].Width
                        };

                        // Show it
                        Instance.ShowNotification(notif);
                    }), DispatcherPriority.Background);
                };

                // Timers are started one after another in the loop, so their delays all count from
                // about the same moment.
                timer.Start();
            }
            
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed must match the
        /// property for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }

        #endregion
    }
}
