/*
 * View models for a tabbed WPF data viewer. TabControlVM<T> holds the observable tab list, the
 * selected tab, close and reload commands and a tab context menu. Closing through the command runs
 * TabPreClose (which can cancel it), then the tab's own Close (which removes it from TabItems),
 * then TabClosed. ProjectTabControlVM binds to a Project's Datasets collection: it asks
 * MainWindowVM to open a tab per dataset and mirrors adds, removes, moves and resets, and a
 * user-closed tab moves its dataset into HiddenDatasets. It also feeds the selected tab's
 * StateString to the status bar. DatasetTabItemVM follows its DataGridVM's Dataset and View to
 * keep its header, loading flag and observation text current.
 */
using CommonWPF.Commands;
using CommonWPF.Extensions;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using Data_Viewer.ViewModels.Grids;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CommonWPF;
using Data_Viewer.ViewModels.Windows;
using System.Threading.Tasks;
using Data_Viewer.ViewModels.Core;

namespace Data_Viewer.ViewModels.Tabs
{
    public class ProjectTabControlVM : TabControlVM<TabItemVM>
    {
        private Project _project;
        public Project Project
        {
            get { return _project; }
            set
            {
                // The old project is unbound before the field changes, so Unbind detaches from and
                // closes tabs for the old project, not the new one; Bind then opens tabs for the
                // new project's datasets.
                if (_project != null)
                {
                    Unbind();
                }
                _project = value;
                if (_project != null)
                {
                    Bind();
                }
                OnPropertyChanged(nameof(Project));
            }
        }
        /// <summary>
        /// Remembers the tab this class last subscribed to, separately from the base SelectedItem,
        /// so its handler can be detached once the selection has already moved on.
        /// </summary>
        private TabItemVM _selectedItem = null;

        private ObservableCollection<Dataset> _datasets;

        /// <summary>
        /// Null when nothing is selected or the selected tab is not a DatasetTabItemVM.
        /// </summary>
        public Dataset ActiveDataset => (SelectedItem as DatasetTabItemVM)?.DataGridVM.Dataset;

        /// <summary>
        /// Returns null when no tab shows the given dataset; Cast requires every tab in TabItems to
        /// be a DatasetTabItemVM.
        /// </summary>
        public DatasetTabItemVM this[Dataset Dataset] => TabItems.Cast<DatasetTabItemVM>().FirstOrDefault(dt => dt.DataGridVM.Dataset == Dataset);

        public ProjectTabControlVM() :
            base()
        {
            TabClosed += ProjectTabControlVM_TabClosed;
            // Listens to its own PropertyChanged because SelectedItem is set in the base class,
            // which raises only the event.
            PropertyChanged += ProjectTabControlVM_PropertyChanged;
        }

        public ProjectTabControlVM(ICommand DropCommand) : this()
        {
            this.DropCommand = DropCommand;
        }

        private void ProjectTabControlVM_TabClosed(TabEventArgs<TabItemVM> obj)
        {
            // The tab has already been removed from TabItems by Close, so the Remove below raises
            // a collection Remove that finds no tab left to close for that dataset.
            DatasetTabItemVM tab = (DatasetTabItemVM)obj.TabItem;
            Project.Datasets.Remove(tab.DataGridVM.Dataset);
            Project.HiddenDatasets.Add(tab.DataGridVM.Dataset);
        }

        private void ProjectTabControlVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(SelectedItem)))
            {
                if (_selectedItem != null)
                {
                    _selectedItem.PropertyChanged -= SelectedItem_PropertyChanged;
                }

                if (SelectedItem != null)
                {
                    SelectedItem.PropertyChanged += SelectedItem_PropertyChanged;
                }

                _selectedItem = SelectedItem;
                // Refreshes the status bar right away for the new selection, since the newly
                // selected tab raised no StateString change of its own.
                SelectedItem_PropertyChanged(this, new PropertyChangedEventArgs(nameof(TabItemVM.StateString)));
                OnPropertyChanged(nameof(ActiveDataset));
            }
        }
        private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(TabItemVM.StateString)))
            {
                // Falls back to StatusBarVM.DEFAULT_TEXT when no tab is selected or its
                // StateString is null.
                MainWindowVM.Instance.StatusBarVM.DefaultText = SelectedItem?.StateString ?? StatusBarVM.DEFAULT_TEXT;
            }
        }

        private void Bind()
        {
            Project.PropertyChanged += Project_PropertyChanged;
            // Keeps the collection instance itself, so the handler can still be detached from it
            // after Project.Datasets points at a new collection.
            _datasets = Project.Datasets;
            if (_datasets != null)
            {
                _datasets.CollectionChanged += Datasets_CollectionChanged;
                foreach (Dataset d in _datasets)
                {
                    MainWindowVM.Instance.OpenDatasetTab(d);
                }
            }
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the collection subscription is moved to the new collection; existing tabs are
            // left as they are.
            if (e.PropertyName.Equals(nameof(Project.Datasets)))
            {
                if (_datasets != null)
                {
                    _datasets.CollectionChanged -= Datasets_CollectionChanged;
                }

                _datasets = Project.Datasets;

                if (_datasets != null)
                {
                    _datasets.CollectionChanged += Datasets_CollectionChanged;
                }
            }
        }

        private void Unbind()
        {
            Project.PropertyChanged -= Project_PropertyChanged;
            if (_datasets != null)
            {
                _datasets.CollectionChanged -= Datasets_CollectionChanged;
                _datasets = null;
            }

            // Each Close removes the tab from TabItems, which is what lets this loop end. Calling
            // Close directly, not the command, raises no TabClosed, so datasets are not moved to
            // HiddenDatasets here.
            while(TabItems.Count > 0)
            {
                TabItems[0].Close(this);
            }
        }

        private void Datasets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Goes from last to first and passes the same starting index each time. If
                    // OpenDatasetTab inserts at that index, the tabs end up in collection order:
                    // for A, B added at 3, B goes to 3, then A goes to 3 and pushes B to 4.
                    for (int i = e.NewItems.Count - 1; i >= 0; i--)
                    {
                        Dataset d = (Dataset)e.NewItems[i];
                        MainWindowVM.Instance.OpenDatasetTab(d, e.NewStartingIndex);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Snapshot, because Close removes items from TabItems while the loop runs. The
                    // direct Close raises no TabClosed, so the dataset is not added to
                    // HiddenDatasets.
                    DatasetTabItemVM[] tabItems = TabItems.OfType<DatasetTabItemVM>().ToArray();
                    for (int i = 0; i < tabItems.Length; i++)
                    {
                        foreach (Dataset d in e.OldItems)
                        {
                            if (tabItems[i].DataGridVM.Dataset == d)
                            {
                                tabItems[i].Close(this);
                            }
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // Assumes tab positions match dataset positions one to one.
                    TabItems.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    Dataset old = (Dataset)e.OldItems[0];
                    Dataset dataset = (Dataset)e.NewItems[0];
                    // Tab references are refreshed through the project explorer panel rather than
                    // by replacing a tab here.
                    MainWindowVM.Instance.MainProjectExplorerPanelVM.InnerDataContext.UpdateTabReferences();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Closes every tab and detaches, then resubscribes and reopens one tab per
                    // dataset now in the collection.
                    Unbind();
                    Bind();
                    break;
            }
        }
    }

    public class DatasetTabItemVM : TabItemVM
    {
        public DataGridVM DataGridVM { get; private set; }
        /// <summary>
        /// Last View and Dataset this tab subscribed to, kept so their handlers can be detached
        /// when DataGridVM swaps them.
        /// </summary>
        private DatasetGrid.DatasetView _view = null;
        private Dataset _dataset = null;

        public DatasetTabItemVM(string Header, DataGridVM DataGridVM) : base(Header)
        {
            this.DataGridVM = DataGridVM;
            this.DataGridVM.PropertyChanged += DataGridVM_PropertyChanged;
            // Runs the Dataset branch of the handler to hook the dataset and set header and
            // loading state. The View branch is not run, so Refreshed is hooked only after
            // DataGridVM raises a View change.
            DataGridVM_PropertyChanged(this, new PropertyChangedEventArgs(nameof(DataGridVM.Dataset)));
            UpdateStateString();
        }

        private void View_Refreshed()
        {
            UpdateStateString();
        }

        /// <summary>
        /// Requires DataGridVM.Dataset to be set. With a view of 40 rows over 100 observations the
        /// text is "40 / 100 Observations"; with no view, or a view showing all 100, it is "100
        /// Observations".
        /// </summary>
        private void UpdateStateString()
        {
            int observations = DataGridVM.Dataset.Observations;
            if (DataGridVM.View != null)
            {
                if (DataGridVM.View.Count != observations)
                {
                    StateString = $"{DataGridVM.View.Count} / {observations} Observations";
                    return;
                }
            }

            StateString = $"{observations} Observations";
        }

        private void UpdateHeader()
        {
            // Adds "*" when the dataset has any changes, for example "Sales*".
            Header = DataGridVM.Dataset.Name + (DataGridVM.Dataset.Changes == DataModel.Data.DataChanges.None ? string.Empty : "*");
        }

        private void UpdateIsLoadingSpinner()
        {
            IsLoading = DataGridVM.Dataset.IsLoading;
        }

        public override void Close<T>(TabControlVM<T> TabControl)
        {
           base.Close(TabControl);
            // Clears the dataset's variable view filter after the tab has been removed from the
            // control.
            DataGridVM.Dataset.VariableViewFilter = null;
        }

        private void DataGridVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataGridVM.Dataset)))
            {
                if (_dataset != null)
                {
                    _dataset.PropertyChanged -= Dataset_PropertyChanged;
                }

                _dataset = DataGridVM.Dataset;

                // When the new dataset is null, _dataset becomes null and header and loading state
                // keep their last values.
                if (DataGridVM.Dataset != null)
                {
                    _dataset.PropertyChanged += Dataset_PropertyChanged;
                    UpdateHeader();
                    UpdateIsLoadingSpinner();
                }
            }
            else if (e.PropertyName.Equals(nameof(DataGridVM.View)))
            {
                if (_view != null)
                {
                    _view.Refreshed -= View_Refreshed;
                }

                if (DataGridVM.View != null)
                {
                    DataGridVM.View.Refreshed += View_Refreshed;
                }
                _view = DataGridVM.View;

                UpdateStateString();
            }
        }

        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both a change flag update and a rename rebuild the header, since it combines the
            // name with the "*" marker.
            if (e.PropertyName.Equals(nameof(Dataset.Changes)))
            {
                UpdateHeader();
            }
            else if (e.PropertyName.Equals(nameof(Dataset.Name)))
            {
                UpdateHeader();
            }
            else if (e.PropertyName.Equals(nameof(Dataset.IsLoading)))
            {
                UpdateIsLoadingSpinner();
            }
            else if (e.PropertyName.Equals(nameof(Dataset.RefreshColors)))
            {

            }
        }
    }

    /// <summary>
    /// Generic tab strip view model; T is the tab item type held in TabItems and passed to the
    /// commands and events.
    /// </summary>
    public class TabControlVM<T> : INotifyPropertyChanged where T : TabItemVM
    {
        public ICommand _closeTabCommand = null;
        public ICommand CloseTabCommand
        {
            get { return _closeTabCommand; }
            set
            {
                _closeTabCommand = value;
                OnPropertyChanged(nameof(CloseTabCommand));
            }
        }

        public ICommand _reloadTabCommand = null;
        public ICommand ReloadTabCommand
        {
            get { return _reloadTabCommand; }
            set
            {
                _reloadTabCommand = value;
                OnPropertyChanged(nameof(ReloadTabCommand));
            }
        }

        private ICommand _dropCommand = null;
        public ICommand DropCommand
        {
            get { return _dropCommand; }
            set
            {
                _dropCommand = value;
                OnPropertyChanged(nameof(DropCommand));
            }
        }

        private T _selectedItem;
        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public ObservableCollection<T> TabItems { get; protected set; }
        public event Action<TabEventArgs<T>> TabClosed;
        public event Action<TabEventArgs<T>> TabReloaded;
        public event Action<TabEventArgs<T>> TabPreClose;

        public ContextMenuVM TabItemsContextMenu { get; protected set; }

        public object _tabsLock = new object();

        public TabControlVM()
        {
            TabItems = new ObservableCollection<T>();
            // CollectionRegistering is a static WPF event. When a binding registers TabItems, the
            // handler enables collection synchronization with _tabsLock, so bound views can take
            // changes made on other threads under that lock.
            BindingOperations.CollectionRegistering += BindingOperations_CollectionRegistering;

            // Every TabPreClose handler receives the same args object, and setting Canceled on it
            // stops the close. Otherwise the tab removes itself and TabClosed is raised with a new
            // args object.
            CloseTabCommand = new DelegateCommand<T>(tab =>
            {
                if (TabPreClose != null)
                {
                    TabEventArgs<T> args = new TabEventArgs<T>(tab);
                    TabPreClose(args);
                    if (args.Canceled)
                    {
                        return;
                    }
                }

                tab.Close(this);
                if (TabClosed != null)
                {
                    TabClosed(new TabEventArgs<T>(tab));
                }
            });

            // Reload starts a background task and returns, so TabReloaded is raised right after
            // the reload starts, not after it finishes.
            ReloadTabCommand = new DelegateCommand<T>(tab =>
            {
                tab.Reload(this);
                if (TabReloaded != null)
                {
                    TabReloaded(new TabEventArgs<T>(tab));
                }
            });

            TabItemsContextMenu = new ContextMenuVM(
                new MenuItemVM("Reload", new DelegateCommand<Border>(delegate (Border Parameter)
                {
                    // The menu item's parameter is a Border inside the tab header. The code walks
                    // up to the enclosing TabItem, whose DataContext is the tab view model, and
                    // runs the shared command so Reload follows the same path as elsewhere.
                    T tab = (T)Parameter.FindParent<TabItem>().DataContext;
                    ReloadTabCommand.Execute(tab);
                }), ImageProvider.GetAbsoluteUrl("Resources/NodeIcons/reloaddataset.png", "Data_Viewer")),
                new MenuItemVM("Close", new DelegateCommand<Border>(delegate (Border Parameter)
                {
                    T tab = (T)Parameter.FindParent<TabItem>().DataContext;
                    CloseTabCommand.Execute(tab);
                }), ImageProvider.GetAbsoluteUrl("Resources/NodeIcons/closedataset.png", "Data_Viewer")),
                new MenuItemVM("Close All", new DelegateCommand<object>(delegate (object Parameter)
                {
                    // Works on a copy because each close removes an item from TabItems. Each tab
                    // goes through CloseTabCommand, so TabPreClose can cancel a single tab while
                    // the rest still close.
                    foreach (T item in TabItems.ToArray())
                    {
                        CloseTabCommand.Execute(item);
                    }
                }), ImageProvider.GetAbsoluteUrl("Resources/NodeIcons/closealldatasets.png", "Data_Viewer"))
                );
        }

        private void BindingOperations_CollectionRegistering(object sender, CollectionRegisteringEventArgs e)
        {
            // Only this control's own TabItems is synchronized; registrations of other collections
            // are ignored.
            if (e.Collection == TabItems)
            {
                BindingOperations.EnableCollectionSynchronization(TabItems, _tabsLock);
            }
        }

        public TabControlVM(ICommand DropCommand) : this()
        {
            this.DropCommand = DropCommand;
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

    public class TabEventArgs<T> where T : TabItemVM
    {
        public bool Handled;
        /// <summary>
        /// Read by CloseTabCommand after TabPreClose; true stops the tab from closing.
        /// </summary>
        public bool Canceled;
        public T TabItem;

        public TabEventArgs(T TabItem)
        {
            this.TabItem = TabItem;
        }
    }

    public class TabItemVM : INotifyPropertyChanged
    {
        private string _header;
        private bool _isSelected;
        private bool _isEnabled;
        /// <summary>
        /// Starts as true, so a tab shows as loading until something sets IsLoading to false.
        /// </summary>
        private bool _isLoading = true;
        private string _stateString;
        private Visibility _visibility;
        private object _content;

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// IsSelected, IsEnabled and IsLoading raise PropertyChanged only when the value actually
        /// changes, while the other properties raise it on every set.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            protected set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public string StateString
        {
            get { return _stateString; }
            protected set
            {
                _stateString = value;
                OnPropertyChanged(nameof(StateString));
            }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged(nameof(Visibility));
            }
        }

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public TabItemVM()
        {
            _isEnabled = true;
        }

        public TabItemVM(string Header) : this()
        {
            this.Header = Header;
        }

        public virtual void Close<T>(TabControlVM<T> TabControl) where T : TabItemVM
        {
            // The cast requires this tab to be a T; removing it is what triggers the collection's
            // change notifications to bound views.
            TabControl.TabItems.Remove((T)this);
        }

        public virtual void Reload<T>(TabControlVM<T> TabControl) where T : TabItemVM
        {
            Task.Factory.StartNew(() =>
            {
                // Runs on a thread pool task; `this as T` passes null when the tab is not a T.
                CoreVM.Instance.ReloadDataset(this as T);
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            // Checks for subscribers first, since raising an event with none attached would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
