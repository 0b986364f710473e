using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using CommonWPF.Extensions;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using Utilities.Collections;

namespace DatasetGrid
{
    /// <summary>
    /// The grid of a dataset: a sorted, filtered view (DatasetView) shown as virtualised columns
    /// of cells beside row headers, with a search bar and a filter bar. The view is refreshed
    /// (deferred) whenever the dataset's sorting, filter, variables or a variable's filters or
    /// format change while the grid is loaded, and once on every load.
    /// </summary>
    public partial class DataGrid : UserControl
    {
        #region Dependency properties

        public static readonly DependencyProperty DatasetProperty = DependencyProperty.Register(nameof(Dataset), typeof(Dataset), typeof(DataGrid), new PropertyMetadata(null, DatasetChanged));
        public static readonly DependencyProperty DataManagerProperty = DependencyProperty.Register(nameof(DataManager), typeof(DataManager), typeof(DataGrid), new PropertyMetadata(DataManager.Default));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(DatasetView), typeof(DataGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedCellsProperty = DependencyProperty.Register(nameof(SelectedCells), typeof(HashedObservableCollection<CellInfo>), typeof(DataGrid), new PropertyMetadata(null, SelectionCollectionChanged));
        public static readonly DependencyProperty SelectedColumnsProperty = DependencyProperty.Register(nameof(SelectedColumns), typeof(HashedObservableCollection<Variable>), typeof(DataGrid), new PropertyMetadata(null, SelectionCollectionChanged));
        public static readonly DependencyProperty HeaderDoubleClickCommandProperty = DependencyProperty.Register(nameof(HeaderDoubleClickCommand), typeof(ICommand), typeof(DataGrid));
        public static readonly DependencyProperty ClearFiltersOnVariableRemovalProperty = DependencyProperty.Register(nameof(ClearFiltersOnVariableRemoval), typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableFilterHiddenProperty = DependencyProperty.Register(nameof(EnableFilterHidden), typeof(bool), typeof(DataGrid), new PropertyMetadata(false, ViewSettingChanged));
        public static readonly DependencyProperty IsDistinctProperty = DependencyProperty.Register(nameof(IsDistinct), typeof(bool), typeof(DataGrid), new PropertyMetadata(false, ViewSettingChanged));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(DataGrid), new PropertyMetadata(false));
        public static readonly DependencyProperty IsSearchBarVisibleProperty = DependencyProperty.Register(nameof(IsSearchBarVisible), typeof(bool), typeof(DataGrid), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsFilterRowVisibleProperty = DependencyProperty.Register(nameof(IsFilterRowVisible), typeof(bool), typeof(DataGrid), new PropertyMetadata(false, IsFilterRowVisibleChanged));
        public static readonly DependencyProperty FilterEditCommandProperty = DependencyProperty.Register(nameof(FilterEditCommand), typeof(ICommand), typeof(DataGrid));
        public static readonly DependencyProperty HiddenFiltersClickCommandProperty = DependencyProperty.Register(nameof(HiddenFiltersClickCommand), typeof(ICommand), typeof(DataGrid));
        public static readonly DependencyProperty CellContextMenuProperty = DependencyProperty.Register(nameof(CellContextMenu), typeof(ContextMenuVM), typeof(DataGrid));
        public static readonly DependencyProperty HeaderContextMenuProperty = DependencyProperty.Register(nameof(HeaderContextMenu), typeof(ContextMenuVM), typeof(DataGrid));
        public static readonly DependencyProperty RowHeaderContextMenuProperty = DependencyProperty.Register(nameof(RowHeaderContextMenu), typeof(ContextMenuVM), typeof(DataGrid));

        /// <summary>
        /// The dataset shown; a new one gets a new view.
        /// </summary>
        public Dataset Dataset
        {
            get { return (Dataset)GetValue(DatasetProperty); }
            set { SetValue(DatasetProperty, value); }
        }

        /// <summary>
        /// Runs the sort, move and filter actions of the headers; DataManager.Default unless set.
        /// </summary>
        public DataManager DataManager
        {
            get { return (DataManager)GetValue(DataManagerProperty); }
            set { SetValue(DataManagerProperty, value); }
        }

        /// <summary>
        /// The view of the current dataset, made by the grid; bind it one way to source.
        /// </summary>
        public DatasetView View
        {
            get { return (DatasetView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public HashedObservableCollection<CellInfo> SelectedCells
        {
            get { return (HashedObservableCollection<CellInfo>)GetValue(SelectedCellsProperty); }
            set { SetValue(SelectedCellsProperty, value); }
        }

        public HashedObservableCollection<Variable> SelectedColumns
        {
            get { return (HashedObservableCollection<Variable>)GetValue(SelectedColumnsProperty); }
            set { SetValue(SelectedColumnsProperty, value); }
        }

        /// <summary>
        /// Run with the ColumnHeader that was double-clicked.
        /// </summary>
        public ICommand HeaderDoubleClickCommand
        {
            get { return (ICommand)GetValue(HeaderDoubleClickCommandProperty); }
            set { SetValue(HeaderDoubleClickCommandProperty, value); }
        }

        public bool ClearFiltersOnVariableRemoval
        {
            get { return (bool)GetValue(ClearFiltersOnVariableRemovalProperty); }
            set { SetValue(ClearFiltersOnVariableRemovalProperty, value); }
        }

        /// <summary>
        /// Whether the filters of hidden variables filter the rows too.
        /// </summary>
        public bool EnableFilterHidden
        {
            get { return (bool)GetValue(EnableFilterHiddenProperty); }
            set { SetValue(EnableFilterHiddenProperty, value); }
        }

        /// <summary>
        /// Whether repeated rows are left out of the view.
        /// </summary>
        public bool IsDistinct
        {
            get { return (bool)GetValue(IsDistinctProperty); }
            set { SetValue(IsDistinctProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsSearchBarVisible
        {
            get { return (bool)GetValue(IsSearchBarVisibleProperty); }
            set { SetValue(IsSearchBarVisibleProperty, value); }
        }

        public bool IsFilterRowVisible
        {
            get { return (bool)GetValue(IsFilterRowVisibleProperty); }
            set { SetValue(IsFilterRowVisibleProperty, value); }
        }

        /// <summary>
        /// Run by the filter bar's edit button with the dataset.
        /// </summary>
        public ICommand FilterEditCommand
        {
            get { return (ICommand)GetValue(FilterEditCommandProperty); }
            set { SetValue(FilterEditCommandProperty, value); }
        }

        /// <summary>
        /// Run with a BulkObservableCollection of the hidden variables' filters.
        /// </summary>
        public ICommand HiddenFiltersClickCommand
        {
            get { return (ICommand)GetValue(HiddenFiltersClickCommandProperty); }
            set { SetValue(HiddenFiltersClickCommandProperty, value); }
        }

        public ContextMenuVM CellContextMenu
        {
            get { return (ContextMenuVM)GetValue(CellContextMenuProperty); }
            set { SetValue(CellContextMenuProperty, value); }
        }

        public ContextMenuVM HeaderContextMenu
        {
            get { return (ContextMenuVM)GetValue(HeaderContextMenuProperty); }
            set { SetValue(HeaderContextMenuProperty, value); }
        }

        public ContextMenuVM RowHeaderContextMenu
        {
            get { return (ContextMenuVM)GetValue(RowHeaderContextMenuProperty); }
            set { SetValue(RowHeaderContextMenuProperty, value); }
        }

        #endregion

        #region Fields and plain properties

        /// <summary>
        /// Raised by ReloadDataviewerSettings; loaded grids listen.
        /// </summary>
        private static event Action SettingsReloaded;

        private readonly CellSelector _cellSelector;
        private readonly CellEditor _cellEditor;

        /// <summary>
        /// Undoes every subscription to the shown dataset and its variables.
        /// </summary>
        private readonly List<Action> _detach = new List<Action>();

        /// <summary>
        /// The anchor of a Shift column selection.
        /// </summary>
        public Variable ShiftAnchoredVariable { get; set; }

        /// <summary>
        /// The ribbon's highlight toggle, pushed to the selected grid.
        /// </summary>
        public bool IsHighlightModeEnabled { get; set; }

        /// <summary>
        /// When set, running out of search results raises FinishedSearchingCurrent (go on in the
        /// next dataset) instead of FinishedSearching.
        /// </summary>
        public bool SearchAllDatasets
        {
            get { return SearchBar.SearchAll; }
            set { SearchBar.SearchAll = value; }
        }

        public string SearchBarText
        {
            get { return SearchBar.SearchInfo.Text; }
            set { SearchBar.SearchInfo.Text = value; }
        }

        internal DataGridCache Cache { get; } = new DataGridCache();

        /// <summary>
        /// The menu of the column headers; its commands get the header.
        /// </summary>
        public ContextMenu HeaderMenu { get; }

        /// <summary>
        /// The menu of the row headers; its commands get the row header.
        /// </summary>
        public ContextMenu RowHeaderMenu { get; }

        /// <summary>
        /// The realised columns, in display order.
        /// </summary>
        public IEnumerable<Column> VisibleColumns
        {
            get
            {
                Panel panel = ColumnsContainer.FindChild<VirtualizingStackPanel>();
                if (panel == null)
                    return new Column[0];
                return panel.Children.OfType<ContentPresenter>().Select(p => p.FindChild<Column>()).Where(c => c != null).ToList();
            }
        }

        #endregion

        public event RoutedEventHandler FinishedSearching;
        public event RoutedEventHandler FinishedSearchingCurrent;

        public DataGrid()
        {
            InitializeComponent();

            // Made per grid; a binding may replace them with the view model's collections.
            SelectedCells = new HashedObservableCollection<CellInfo>();
            SelectedColumns = new HashedObservableCollection<Variable>();

            _cellSelector = new CellSelector(this);
            _cellEditor = new CellEditor(this);
            RowHeadersColumn.CellSelector = _cellSelector;

            ColumnsContainer.ContextMenu = CreateMenu(nameof(CellContextMenu));
            HeaderMenu = CreateMenu(nameof(HeaderContextMenu));
            RowHeaderMenu = CreateMenu(nameof(RowHeaderContextMenu));

            SearchBar.FindNextClicked += (s, e) => Find(true);
            SearchBar.FindPreviousClick += (s, e) => Find(false);
            SearchBar.SearchInfo.PropertyChanged += (s, e) => ApplySearchPreview();

            Loaded += DataGrid_Loaded;
            Unloaded += DataGrid_Unloaded;
        }

        #region Public methods

        /// <summary>
        /// The realised cell of an info, or null.
        /// </summary>
        public Cell GetCell(CellInfo Info)
        {
            if (Dataset == null || Info.ColIndex < 0 || Info.ColIndex >= Dataset.Variables.Count)
                return null;

            Variable variable = Dataset.Variables[Info.ColIndex];
            Column column = VisibleColumns.FirstOrDefault(c => c.Variable == variable);
            return column == null ? null : column.GetCellAtIndex(Info.RowIndex);
        }

        /// <summary>
        /// Puts the rectangle around the cells on the clipboard as text: a tab between columns,
        /// a line per row, empty where a cell of the rectangle is not among them.
        /// </summary>
        public void Copy(IEnumerable<CellInfo> Cells)
        {
            HashSet<CellInfo> cells = new HashSet<CellInfo>(Cells);
            if (cells.Count == 0 || View == null)
                return;

            int firstCol = cells.Min(c => c.ColIndex), lastCol = cells.Max(c => c.ColIndex);
            int firstRow = cells.Min(c => c.RowIndex), lastRow = cells.Max(c => c.RowIndex);
            StringBuilder text = new StringBuilder();
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int col = firstCol; col <= lastCol; col++)
                {
                    if (col > firstCol)
                        text.Append('\t');
                    if (cells.Contains(new CellInfo(col, row)) && col < Dataset.Variables.Count && row < View.Count)
                        text.Append(CellText(View[col, row]));
                }
                text.AppendLine();
            }
            Clipboard.SetText(text.ToString());
        }

        public void BringColumnIntoView(int ColIndex)
        {
            VirtualizingStackPanel panel = ColumnsContainer.FindChild<VirtualizingStackPanel>();
            if (panel != null && ColIndex >= 0 && ColIndex < ColumnsContainer.Items.Count)
                panel.BringIndexIntoViewPublic(ColIndex);
        }

        /// <summary>
        /// Scrolls the least that shows the view row.
        /// </summary>
        public void BringRowIntoView(int RowIndex)
        {
            if (RowIndex < 0)
                return;

            double top = RowIndex * Cell.HEIGHT;
            if (top < VerticalScrollBar.Value)
                VerticalScrollBar.Value = top;
            else if (top + Cell.HEIGHT > VerticalScrollBar.Value + VerticalScrollBar.ViewportSize)
                VerticalScrollBar.Value = top + Cell.HEIGHT - VerticalScrollBar.ViewportSize;
        }

        /// <summary>
        /// A diagnostic line, written to the trace listeners that the configuration turns on.
        /// </summary>
        public void LogIfEnabled(string Message)
        {
            Trace.WriteLine(Message, nameof(DataGrid));
        }

        /// <summary>
        /// Applies the program settings that the grids read (the row numbers, ShowRowID) to every
        /// loaded grid.
        /// </summary>
        public static void ReloadDataviewerSettings()
        {
            SettingsReloaded?.Invoke();
        }

        #endregion

        #region Dataset and view

        private static void DatasetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;

            if (grid.View != null)
                grid.View.Refreshed -= grid.View_Refreshed;

            grid.ShiftAnchoredVariable = null;
            grid.View = e.NewValue == null ? null : new DatasetView(grid);

            if (grid.View != null)
            {
                grid.View.Refreshed += grid.View_Refreshed;
                // Deferred, so the columns of the old dataset are gone when it runs.
                grid.View.DeferRefresh();
            }
            grid.Attach();
        }

        private static void ViewSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGrid)d).View?.DeferRefresh();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsReloaded -= RowHeadersColumn.UpdateVisibleRowHeaders;
            SettingsReloaded += RowHeadersColumn.UpdateVisibleRowHeaders;
            Attach();
            // Changes made while the grid was not loaded were not followed.
            View?.DeferRefresh();
        }

        private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            SettingsReloaded -= RowHeadersColumn.UpdateVisibleRowHeaders;
            Detach();
        }

        /// <summary>
        /// Follows the shown dataset while loaded: sorting, filter, the variable lists, and each
        /// variable's filters and format.
        /// </summary>
        private void Attach()
        {
            Detach();
            Dataset dataset = Dataset;
            if (dataset == null || !IsLoaded)
                return;

            Hook(dataset, Dataset_PropertyChanged);
            Hook(dataset.SortDescriptions, Model_CollectionChanged);
            Hook(dataset.Variables, Variables_CollectionChanged);
            Hook(dataset.HiddenVariables, Variables_CollectionChanged);
            foreach (Variable variable in dataset.Variables.Concat(dataset.HiddenVariables))
            {
                Hook(variable, Variable_PropertyChanged);
                Hook(variable.ExcludeFilters, Model_CollectionChanged);
            }
        }

        private void Detach()
        {
            foreach (Action detach in _detach)
                detach();
            _detach.Clear();
        }

        private void Hook(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            source.PropertyChanged += handler;
            _detach.Add(() => source.PropertyChanged -= handler);
        }

        private void Hook(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            source.CollectionChanged += handler;
            _detach.Add(() => source.CollectionChanged -= handler);
        }

        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DataModel.Data.DataFiles.Datasets.Dataset.Variables):
                case nameof(DataModel.Data.DataFiles.Datasets.Dataset.HiddenVariables):
                case nameof(DataModel.Data.DataFiles.Datasets.Dataset.SortDescriptions):
                    Attach();
                    View?.DeferRefresh();
                    break;
                case nameof(DataModel.Data.DataFiles.Datasets.Dataset.Filter):
                case nameof(DataModel.Data.DataFiles.Datasets.Dataset.RefreshColors):
                    View?.DeferRefresh();
                    break;
            }
        }

        private void Variables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Attach();
            View?.DeferRefresh();
        }

        private void Variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Variable.ContentsFilter) || e.PropertyName == nameof(Variable.DataFormat) || e.PropertyName == nameof(Variable.Values))
                View?.DeferRefresh();
        }

        private void Model_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            View?.DeferRefresh();
        }

        private void View_Refreshed()
        {
            RowHeadersColumn.ItemsCount = View.Count;
            foreach (Column column in VisibleColumns)
                ShowColumn(column);

            FilterBar.Visibility = Dataset.Filter != null ? Visibility.Visible : Visibility.Collapsed;
            HiddenFiltersButton.Visibility = EnableFilterHidden && HiddenFilters().Any() ? Visibility.Visible : Visibility.Collapsed;

            UpdateScrollBar();
            SyncRows();
        }

        private void Column_Loaded(object sender, RoutedEventArgs e)
        {
            Column column = (Column)sender;
            column.Header.ContextMenu = HeaderMenu;
            if (View != null)
                ShowColumn(column);
        }

        /// <summary>
        /// Gives a realised column its part of the view, its filter box, selection, width and
        /// scroll position.
        /// </summary>
        private void ShowColumn(Column column)
        {
            if (column.Variable == null || !Dataset.Variables.Contains(column.Variable))
                return;

            try
            {
                column.View = View[column.Variable];
            }
            catch (KeyNotFoundException)
            {
                // A variable added since the last refresh.
                View.DeferRefresh();
                return;
            }

            column.FilterBox.Visibility = IsFilterRowVisible ? Visibility.Visible : Visibility.Collapsed;
            column.IsSelected = SelectedColumns.Contains(column.Variable);
            column.Header.SortInfo = Dataset.SortDescriptions[column.Variable];
            column.FitContents();
            column.CellsContainer.FindChild<ScrollViewer>()?.ScrollToVerticalOffset(Math.Floor(VerticalScrollBar.Value / Cell.HEIGHT));
        }

        #endregion

        #region Scrolling

        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SyncRows();
        }

        private void ColumnsContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ViewportHeightChange != 0)
                UpdateScrollBar();
        }

        private static void IsFilterRowVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;
            foreach (Column column in grid.VisibleColumns)
                column.FilterBox.Visibility = grid.IsFilterRowVisible ? Visibility.Visible : Visibility.Collapsed;
            grid.UpdateScrollBar();
        }

        /// <summary>
        /// The scroll bar's range in pixels: the rows that do not fit below the headers (and the
        /// filter row), each Cell.HEIGHT high.
        /// </summary>
        private void UpdateScrollBar()
        {
            ScrollViewer viewer = ColumnsContainer.FindChild<ScrollViewer>();
            double height = (viewer != null ? viewer.ViewportHeight : ColumnsContainer.ActualHeight)
                - ColumnHeader.HEIGHT - (IsFilterRowVisible ? Cell.HEIGHT : 0);
            int rows = Math.Max(1, (int)(height / Cell.HEIGHT));
            int count = View == null ? 0 : View.Count;

            VerticalScrollBar.SmallChange = Cell.HEIGHT;
            VerticalScrollBar.LargeChange = rows * Cell.HEIGHT;
            VerticalScrollBar.ViewportSize = rows * Cell.HEIGHT;
            VerticalScrollBar.Maximum = Math.Max(0, (count - rows) * Cell.HEIGHT);
        }

        /// <summary>
        /// Scrolls the row headers and every realised column to the scroll bar's first row.
        /// </summary>
        private void SyncRows()
        {
            double row = Math.Floor(VerticalScrollBar.Value / Cell.HEIGHT);
            RowHeadersColumn.ScrollViewer?.ScrollToVerticalOffset(row);
            foreach (Column column in VisibleColumns)
                column.CellsContainer.FindChild<ScrollViewer>()?.ScrollToVerticalOffset(row);
        }

        #endregion

        #region Selection

        private static void SelectionCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;
            if (e.OldValue is INotifyCollectionChanged old)
                old.CollectionChanged -= grid.Selection_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged collection)
                collection.CollectionChanged += grid.Selection_CollectionChanged;
            grid.Selection_CollectionChanged(grid, null);
        }

        /// <summary>
        /// Shows the selected cells, their row headers and the selected columns.
        /// </summary>
        private void Selection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedCells == null || SelectedColumns == null)
                return;

            foreach (Column column in VisibleColumns)
            {
                column.IsSelected = SelectedColumns.Contains(column.Variable);
                foreach (Cell cell in column.VisibleCells)
                {
                    cell.IsSelected = SelectedCells.Contains(cell.CellInfo);
                    column.HighlightRowHeader(cell);
                }
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Walks the view row by row from the last found cell to the next (or previous) cell whose
        /// text holds the search text, and shows it. When there is none, the search starts over
        /// next time and FinishedSearching (FinishedSearchingCurrent when searching all datasets)
        /// is raised.
        /// </summary>
        private void Find(bool Forward)
        {
            SearchInfo info = SearchBar.SearchInfo;
            if (View == null || string.IsNullOrEmpty(info.Text) || Dataset.Variables.Count == 0)
                return;

            int cols = Dataset.Variables.Count;
            long total = (long)cols * View.Count;
            long step = Forward ? 1 : -1;
            long position = info.FoundObject == null ? (Forward ? -1 : total) : (long)info.FoundObject.RowIndex * cols + info.FoundObject.ColIndex;

            for (position += step; position >= 0 && position < total; position += step)
            {
                int col = (int)(position % cols), row = (int)(position / cols);
                if (CellText(View[col, row]).IndexOf(info.Text, info.Comparison) != -1)
                {
                    info.FoundObject = new CellInfo(col, row);
                    BringColumnIntoView(col);
                    BringRowIntoView(row);
                    return;
                }
            }

            info.FoundObject = null;
            if (SearchBar.SearchAll)
                FinishedSearchingCurrent?.Invoke(this, new RoutedEventArgs());
            else
                FinishedSearching?.Invoke(this, new RoutedEventArgs());
        }

        private void ApplySearchPreview()
        {
            foreach (Column column in VisibleColumns)
                column.ApplySearchPreview(SearchBar.SearchInfo);
        }

        /// <summary>
        /// The text a cell shows for a value of the view (as Cell does).
        /// </summary>
        private static string CellText(object Value)
        {
            object content = (Value as VariableContent)?.Content;
            if (content is double d)
                return double.IsNegativeInfinity(d) ? string.Empty : d.ToString();
            return content == null ? string.Empty : content.ToString().TrimEnd();
        }

        #endregion

        #region Filters and menus

        private void FilterBar_Cleared(object sender, RoutedEventArgs e)
        {
            DatasetFilterAction action = new DatasetFilterAction(Dataset, null);
            DataManager.Execute(action);
            Dataset.Actions.Add(action);
        }

        private IEnumerable<VariableFilterReference> HiddenFilters()
        {
            foreach (Variable variable in Dataset.HiddenVariables)
            {
                if (!string.IsNullOrEmpty(variable.ContentsFilter))
                    yield return new VariableFilterReference(variable, true);
                if (variable.ExcludeFilters.Count > 0)
                    yield return new VariableFilterReference(variable, false);
            }
        }

        private void HiddenFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            BulkObservableCollection<VariableFilterReference> filters = new BulkObservableCollection<VariableFilterReference>(HiddenFilters());
            if (HiddenFiltersClickCommand != null && HiddenFiltersClickCommand.CanExecute(filters))
                HiddenFiltersClickCommand.Execute(filters);
        }

        /// <summary>
        /// A context menu in CommonWPF's style over one of the menu view models of this grid.
        /// </summary>
        private ContextMenu CreateMenu(string ViewModelProperty)
        {
            ContextMenu menu = new ContextMenu
            {
                Style = TryFindResource(new ComponentResourceKey(typeof(ContextMenuVM), "ContextMenuStyle")) as Style
            };
            menu.SetBinding(DataContextProperty, new Binding(ViewModelProperty) { Source = this });
            return menu;
        }

        #endregion
    }
}
