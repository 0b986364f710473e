/*
 * View model behind a dataset grid: it holds the dataset, column and cell selections, search-bar
 * and filter-row flags, a status bar, three context menus and the grid commands. Assigning View
 * hooks the grid's search-finished events, and FocusedVariable scrolls through that View, so View
 * must be set before either is used. OpenDistinct builds a reduced dataset with the chosen
 * variables visible and the rest hidden, then opens it in a DistinctDatasetGridVM whose GridSource
 * points back here. AddValueFilter turns picked cell values into an SQL IN expression, merges it
 * with any existing SQL filter and runs it through the data manager; from a distinct grid it
 * filters the source grid as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Utilities;
using Utilities.Collections;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.Filters;
using CommonWPF.Commands;
using System.Windows;
using Data_Viewer.Commands;
using DatasetGrid;
using Data_Viewer.Views.Windows;
using Data_Viewer.ViewModels.Panels;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Core;
using SQLProcessing.Expressions;
using Expression = SQLProcessing.Expressions.Expression;
using DataModel.Data.DataManagement.Actions;
using Common;
using Common.Workers;
using Common.SQL;
using Data_Viewer.ViewModels.Windows;
using System.Windows.Input;
using CommonWPF.Views.Messages;

namespace Data_Viewer.ViewModels.Grids
{
    /// <summary>
    /// ViewModel for DataGrid
    /// </summary>
    public class DataGridVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Dataset
        /// </summary>
        private Dataset _dataset;
        /// <summary>
        /// The Dataset of the backing DatasetView, this should always be the Dataset that the DatasetView displays if applicable
        /// </summary>
        public Dataset Dataset
        {
            [DebuggerStepThrough]
            get => this._dataset;
            // Synchronized locks on the instance, so the attributed setters of one grid view model
            // run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this._dataset = value;
                OnPropertyChanged(nameof(Dataset));
            }
        }

        /// <summary>
        /// Backing field for FocusedVariable
        /// </summary>
        Variable _focusedVariable;
        /// <summary>
        /// The variable that is currently focused in the DataView
        /// </summary>
        public Variable FocusedVariable
        {
            [DebuggerStepThrough]
            get => this._focusedVariable;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this._focusedVariable = value;

                if (Properties.Settings.Default.ScrollToVariableOnSelect)
                {
                    // Needs Dataset and View to be non-null when the setting is on; the index is
                    // the variable's position among visible variables only, capped at the last
                    // column.
                    int number = Dataset.Variables.IndexOf(this._focusedVariable);
                    View.Grid.BringColumnIntoView(Math.Min(Dataset.Variables.Count - 1, number));
                } 
                this.OnPropertyChanged(nameof(FocusedVariable));
            }
        }

        /// <summary>
        /// Opens a VariableFiltersWindow listing the filter references passed as the command
        /// parameter; it is built in the constructor.
        /// </summary>
        public CommonWPF.Commands.DelegateCommand<BulkObservableCollection<DatasetGrid.VariableFilterReference>> HiddenFiltersClickCommand { get; private set; }

        /// <summary>
        /// Collection of the SelectedColumns in the data view
        /// </summary>
        public HashedObservableCollection<Variable> SelectedColumns { get; protected set; } = new HashedObservableCollection<Variable>();

        /// <summary>
        /// Collection of the cells selected in the data view
        /// </summary>
        public HashedObservableCollection<CellInfo> SelectedCells { get; protected set; } = new HashedObservableCollection<CellInfo>();

        /// <summary>
        /// Backing field for IsSearchBarVisible
        /// </summary>
        private bool _isSearchBarVisible;
        /// <summary>
        /// Indicates whether the SearchBar is visible
        /// </summary>
        public bool IsSearchBarVisible
        {
            [DebuggerStepThrough]
            get => this._isSearchBarVisible;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this._isSearchBarVisible = value;
                OnPropertyChanged(nameof(IsSearchBarVisible));
            }
        }

        /// <summary>
        /// Backing field for IsFilterRowVisible
        /// </summary>
        private bool _isFilterRowVisible;
        /// <summary>
        /// Indicates whether the filter row above the header is visible
        /// </summary>
        public bool IsFilterRowVisible
        {
            [DebuggerStepThrough]
            get => this._isFilterRowVisible;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this._isFilterRowVisible = value;
                OnPropertyChanged(nameof(IsFilterRowVisible));
            }
        }

        /// <summary>
        /// Gets the StatusBarVM
        /// </summary>
        public StatusBarVM StatusBar { get; protected set; }

        /// <summary>
        /// Command to fires on a double click of a column heading
        /// </summary>
        public DelegateCommand<ColumnHeader> HeaderDoubleClickCommand { get; protected set; }

        /// <summary>
        /// Cell, header and row-header menus are each created in the constructor with this view
        /// model as owner.
        /// </summary>
        public ContextMenuVM CellContextMenu { get; protected set; }

        public ContextMenuVM HeaderContextMenu { get; protected set; }

        public ContextMenuVM RowHeaderContextMenu { get; protected set; }

        /// <summary>
        /// Toggles the search bar; the parameter is ignored.
        /// </summary>
        public DelegateCommand<object> FindCommand { get; private set; }

        public ICommand FilterEditCommand { get; protected set; }

        /// <summary>
        /// Backing field for View
        /// </summary>
        private DatasetView _view;
        /// <summary>
        /// The dataset view backing the datagrid
        /// </summary>
        public DatasetView View
        {
            [DebuggerStepThrough]
            get => this._view;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Detaches from the previous grid first so a replaced grid no longer calls into
                // this view model.
                if (this._view != null)
                {
                    this._view.Grid.FinishedSearching -= this.Grid_FinishedSearching;
                    this._view.Grid.FinishedSearchingCurrent -= this.Grid_FinishedSearchingCurrent;
                } 
                this._view = value;
                if (this._view != null)
                {
                    this._view.Grid.FinishedSearching += this.Grid_FinishedSearching;
                    this._view.Grid.FinishedSearchingCurrent += this.Grid_FinishedSearchingCurrent;
                }
                // The literal "View" is what DistinctDatasetGridVM matches in its PropertyChanged
                // handler.
                this.OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// Dragged data that is not a DataGridVM reaches ValidateColumnTransfer as null; the base
        /// implementation refuses every transfer.
        /// </summary>
        public Func<object, bool> CanAcceptColumnTransfer => (d) => this.ValidateColumnTransfer(d as DataGridVM);

        /// <summary>
        /// Defaults to true; DistinctDatasetGridVM turns it off.
        /// </summary>
        private bool _clearFiltersOnVariableRemoval = true;
        public bool ClearFiltersOnVariableRemoval
        {
            get => _clearFiltersOnVariableRemoval;
            set
            {
                _clearFiltersOnVariableRemoval = value;
                OnPropertyChanged(nameof(ClearFiltersOnVariableRemoval));
            }
        }

        /// <summary>
        /// Defaults to false; DistinctDatasetGridVM turns it on.
        /// </summary>
        private bool _enableFilterHidden = false;
        public bool EnableFilterHidden
        {
            get => _enableFilterHidden;
            set
            {
                _enableFilterHidden = value;
                OnPropertyChanged(nameof(EnableFilterHidden));
            }
        }

        /// <summary>
        /// MainWindowDataGrid is passed only to the header context menu.
        /// </summary>
        public DataGridVM(Dataset Dataset, bool MainWindowDataGrid)
        {
            this.StatusBar = new StatusBarVM(new Worker());
            this.Dataset = Dataset;

            // Double-clicking a header opens a distinct-values view for that one column's
            // variable.
            this.HeaderDoubleClickCommand = new DelegateCommand<ColumnHeader>((ch) => this.OpenDistinct(ch.Column.Variable));

            this.CellContextMenu = new CellsContextMenu(this);
            this.HeaderContextMenu = new HeaderContextMenu(this, MainWindowDataGrid);
            this.RowHeaderContextMenu = new RowHeaderContextMenu(this);

            FilterEditCommand = StaticCommands.FilterCommand;
            FindCommand = new DelegateCommand<object>((p) => {
                IsSearchBarVisible = !IsSearchBarVisible;
            });

            HiddenFiltersClickCommand = new CommonWPF.Commands.DelegateCommand<BulkObservableCollection<VariableFilterReference>>(f =>
            {
                // The title uses the dataset name at click time, not at construction.
                VariableFiltersWindow window = new VariableFiltersWindow(f, "Other filters applied on dataset " + this.Dataset.Name);

                window.Show();
            });
        }

        /// <summary>
        /// Opens a tab with distinct values from the Variables that are given
        /// </summary>
        /// <param name="Variables"></param>
        public void OpenDistinct(params Variable[] Variables)
        {
            // The set drops duplicate variables passed in.
            HashSet<Variable> visible = new HashSet<Variable>(Variables);

            // Creates an empty dataset of the same runtime type, which needs a parameterless
            // constructor; the Variable objects added below are the same instances as in the
            // source.
            Dataset source = (Dataset)Activator.CreateInstance(this.Dataset.GetType());
            source.Name = this.Dataset.Name;

            foreach (Variable var in visible)
                source.Variables.Add(var);

            // Every source variable, visible or hidden, that was not chosen becomes hidden; e.g.
            // visible {A,B,C}, hidden {D}, choosing B gives visible {B} and hidden {A,C,D}.
            Variable[] hiddenVariables = this.Dataset.Variables.Concat(Dataset.HiddenVariables).ToArray();
            foreach (Variable var in hiddenVariables)
            {
                if (visible.Contains(var))
                    continue;

                source.HiddenVariables.Add(var);
            }

            // A null filter stays null.
            source.Filter = this.Dataset.Filter?.Copy();

            DistinctDatasetGridVM vm = new DistinctDatasetGridVM(source);
            DockPanelVM dockPanel = new DockPanelVM();
            dockPanel.Items.Add(new DistinctDatasetGridPanelVM("Distinct ~ " + Dataset.Name, vm));
            
            // GridSource is assigned after the panel is added; AddValueFilter in the distinct grid
            // relies on it to reach this grid.
            MainWindowVM.Instance.RightWindowDockPanelVM.Items.Add(dockPanel);
            vm.GridSource = this;
        }

        protected virtual bool ValidateColumnTransfer(DataGridVM DataGrid)
        {
            return false;
        }

        public void Grid_FinishedSearching(object sender, RoutedEventArgs e)
        {
            // Raised when the grid reports no further matches in the current dataset.
            MessageDialog.Show("Search Results", null, "No more search results found", -1, "OK");
        }

        public void Grid_FinishedSearchingCurrent(object sender, RoutedEventArgs e)
        {
            // Continues the search in the next dataset tab, copying this grid's search text
            // across.
            string filtertext = View.Grid.SearchBarText;

            DatasetTabItemVM nextTab = null;
            var tabControl = MainWindowVM.Instance.TabControlVM;
            List<DatasetTabItemVM> datasetTabs = tabControl.TabItems.OfType<DatasetTabItemVM>().ToList();
            // Out-of-range i + 1 throws and the catch wraps to the first tab; e.g. three tabs with
            // index 2 selected move to index 0, and an unfound tab (-1) also gives index 0.
            int i = datasetTabs.IndexOf((DatasetTabItemVM)tabControl.SelectedItem);
            try
            {
                nextTab = datasetTabs[i + 1];
            }
            catch
            {
                nextTab = datasetTabs[0];
            }

            MainWindowVM.Instance.SetSelectedTab(nextTab, "Next dataset...");
            nextTab.DataGridVM.IsSearchBarVisible = true;

            // Loaded priority runs this after higher-priority dispatcher work such as layout of
            // the newly selected tab.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                nextTab.DataGridVM.View.Grid.SearchBarText = filtertext;
                nextTab.DataGridVM.View.Grid.SearchAllDatasets = true;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Builds text like "Age IN (30,40) AND City NOT IN ('x')", one clause per variable, with
        /// Exclude negating every clause; each value set and the dictionary must be non-empty,
        /// since an empty one makes a Remove below throw.
        /// </summary>
        public void AddValueFilter(Dictionary<Variable, HashSet<object>> Values, bool Exclude)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var kvp in Values)
            {
                StringBuilder values = new StringBuilder();
                // Numbers go unquoted; other values are single-quoted with embedded apostrophes
                // escaped as \'.
                foreach (var v in kvp.Value)
                    values.Append(string.Format("{0}{1}{0},", (v.IsNumber() ? "" : "'"), v.ToText().Replace("'", "\\'")));

                // Drops the trailing comma.
                values.Remove(values.Length - 1, 1);

                // Only when the single value is the quoted text null in any letter case; just an
                // uppercase NULL is replaced, turning 'NULL' into '-∞'.
                if (values.ToString().ToLower() == "'null'")
                    values.Replace("NULL", "-∞");

                string column;
                // Variables with a data format are compared on their formatted value rather than
                // the raw column.
                if (kvp.Key.DataFormat == null)
                {
                    column = kvp.Key.Name;
                }
                else
                {
                    column = $"FORMAT({kvp.Key.Name}, GETFORMAT({kvp.Key.Name}))";
                }

                sb.Append(string.Format("{0} {1}IN ({2}) AND ", column, (Exclude ? "NOT " : ""), values));
            }

            // Cuts the final "AND ", leaving one trailing space that the parser receives.
            sb.Remove(sb.Length - 4, 4);

            // The expression is parsed against this dataset's SQL table; any parser error aborts
            // with a ParserException before any filter changes.
            SQLHelper helper = new SQLHelper(this.Dataset.ToSQLTable());
            Expression expression = helper.ParseExpression(sb.ToString(), true);

            if (helper.Parser.Errors.Count > 0)
            {
                throw new SQLProcessing.Exceptions.ParserException("Invalid SQL expression constructed");
            }

            SQLFilter filter = new SQLFilter(expression);

            // A non-SQL existing filter is replaced rather than merged.
            if (this.Dataset.Filter is SQLFilter sqlTableFilter)
            {
                filter = sqlTableFilter.Merge(filter);
            }

            List<DataAction> actions = new List<DataAction>();
            actions.Add(new DatasetFilterAction(this.Dataset, filter));
            // In a distinct grid the same values also filter the source grid's dataset, merged
            // with its own SQL filter when it has one.
            if (this is DistinctDatasetGridVM distinct)
            {
                DataGridVM DataGrid = distinct.GridSource;

                if (DataGrid.Dataset.Filter is SQLFilter sqlFilter)
                {
                    actions.Add(new DatasetFilterAction(DataGrid.Dataset, sqlFilter.Merge(filter)));
                }
                else
                {
                    actions.Add(new DatasetFilterAction(DataGrid.Dataset, filter));
                }
            }

            // Both filter actions run together as one action described "Apply filter", which is
            // recorded only in this dataset's Actions.
            MultiDataAction multiAction = new MultiDataAction(new object(), actions.ToArray());
            multiAction.Description = "Apply filter";
            CoreVM.Instance.DataManager.Execute(multiAction);
            this.Dataset.Actions.Add(multiAction);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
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

    /// <summary>
    /// Grid for the distinct-values view opened by OpenDistinct; GridSource links it to the grid it
    /// came from.
    /// </summary>
    public class DistinctDatasetGridVM : DataGridVM
    {
        public DataGridVM GridSource { get; set; }

        public DistinctDatasetGridVM(Dataset Dataset) : base(Dataset, true)
        {
            // Clearing the command means double-clicking a header here opens no further distinct
            // view.
            this.HeaderDoubleClickCommand = null;
            this.PropertyChanged += DistinctDatasetGridVM_PropertyChanged;

            // The base constructor never sets View, so this runs only if a View was assigned
            // during construction.
            if (this.View != null)
            {
                this.ViewRefreshed();
            }

            this.ClearFiltersOnVariableRemoval = false;
            this.EnableFilterHidden = true;
        }

        /// <summary>
        /// Private to this class, separate from the base field; it remembers the last View seen so
        /// the Refreshed handler can be detached.
        /// </summary>
        private DatasetView _view;
        private void DistinctDatasetGridVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the "View" name the base View setter raises.
            if (e.PropertyName.Equals("View"))
            {
                if (this._view != null)
                {
                    this._view.Refreshed -= this.ViewRefreshed;
                }
                if (this.View != null)
                {
                    this.View.Refreshed += this.ViewRefreshed;
                    // Updates the status text at once instead of waiting for the first refresh.
                    this.ViewRefreshed();
                }
                this._view = this.View;
            }
        }

        /// <summary>
        /// Sets the status text to the view's row count, e.g. 120 rows gives "120 Observations".
        /// </summary>
        private void ViewRefreshed()
        {
            if (this.StatusBar == null)
                return;

            this.StatusBar.DefaultText = string.Format("{0} Observations", this.View.Count);
        }

        protected override bool ValidateColumnTransfer(DataGridVM DataGrid)
        {
            // Accepts columns only from a grid whose dataset has the same name as the source
            // grid's dataset; either side missing refuses.
            return this.GridSource != null && DataGrid != null && this.GridSource.Dataset.Name == DataGrid.Dataset.Name;
        }
    }
}
