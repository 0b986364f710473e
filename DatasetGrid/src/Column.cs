/*
 * Shows one dataset variable's values as a vertical, virtualized list of cells inside a DataGrid,
 * and keeps each realized Cell in step with the grid. Whenever the item generator finishes
 * creating containers, UpdateVisibleCells rebuilds VisibleCells. For each cell it assigns a
 * CellInfo of column and row, selection state, background and right border, then refreshes the
 * matching row header and the search preview. Sizing works through MinWidth: SizeChanged only ever
 * raises it, and FitContents measures the values and header once, caching the result per Variable
 * in Owner.Cache.ColumnWidths. If the control is not yet loaded, FitContents waits for Loaded.
 */
using CommonWPF.Extensions;
using DataModel.Data.DataFiles.Variables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Utilities;
using Utilities.Collections;

namespace DatasetGrid
{
    /// <summary>
    /// Interaction logic for Column.xaml
    /// </summary>
    public partial class Column : UserControl, INotifyPropertyChanged
    {
        public Variable Variable
        {
            get { return (Variable)GetValue(VariableProperty); }
            set { SetValue(VariableProperty, value); }
        }
        public static readonly DependencyProperty VariableProperty =
            DependencyProperty.Register("Variable", typeof(Variable), typeof(Column),
                new PropertyMetadata(null));
        /// <summary>
        /// Sets IsDistinct to true when a Variable named "DSTNCT" is assigned. It only ever sets
        /// true, so assigning another Variable afterwards leaves the flag as it was.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VariableProperty &&
                Variable != null && Variable.Name == "DSTNCT")
                IsDistinct = true;
        }

        /// <summary>
        /// Column_SizeChanged and FitContents act only in Dynamic or Both mode. Column_SizeChanged
        /// writes the grown width to the owner's cache only in Both mode.
        /// </summary>
        public ColumnSizeMode SizeMode
        {
            get { return (ColumnSizeMode)GetValue(SizeModeProperty); }
            set { SetValue(SizeModeProperty, value); }
        }
        public static readonly DependencyProperty SizeModeProperty =
            DependencyProperty.Register("SizeMode", typeof(ColumnSizeMode), typeof(Column),
                new PropertyMetadata(ColumnSizeMode.Both));
        
        public int SizeSamplesCount
        {
            get { return (int)GetValue(SizeSamplesCountProperty); }
            set { SetValue(SizeSamplesCountProperty, value); }
        }
        public static readonly DependencyProperty SizeSamplesCountProperty =
            DependencyProperty.Register("SizeSamplesCount", typeof(int), typeof(Column),
                new PropertyMetadata(150));
        
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(Column),
                new PropertyMetadata(false));
        
        public bool IsDistinct
        {
            get { return (bool)GetValue(IsDistinctProperty); }
            set { SetValue(IsDistinctProperty, value); }
        }
        public static readonly DependencyProperty IsDistinctProperty =
            DependencyProperty.Register("IsDistinct", typeof(bool), typeof(Column),
                new PropertyMetadata(false));

        public bool DataIsFocused
        {
            get { return (bool)GetValue(DataIsFocusedProperty); }
            set { SetValue(DataIsFocusedProperty, value); }
        }
        public static readonly DependencyProperty DataIsFocusedProperty =
            DependencyProperty.Register("DataIsFocused", typeof(bool), typeof(Column),
                new PropertyMetadata(false));

        /// <summary>
        /// Cached after the first lookup that finds something; a null result is looked up again on
        /// the next access.
        /// </summary>
        private ScrollViewer _sv;
        public ScrollViewer ScrollViewer
        {
            get
            {
                if (_sv == null)
                    _sv = this.FindNthChild<ScrollViewer>(2);
                return _sv;
            }
        }

        private VirtualizingStackPanel _itemsPanel;
        public VirtualizingStackPanel ItemsPanel
        {
            get
            {
                if (_itemsPanel == null)
                    _itemsPanel = this.FindChild<VirtualizingStackPanel>();
                return _itemsPanel;
            }
        }

        /// <summary>
        /// The owner is found by walking up the visual tree, so it is null until the control is
        /// placed in a DataGrid. PropertyChanged fires once, on the first successful lookup, so
        /// bindings to Owner update then.
        /// </summary>
        private DataGrid _owner;
        public DataGrid Owner
        {
            get
            {
                if (_owner == null)
                {
                    _owner = this.FindParent<DataGrid>();
                    if (PropertyChanged != null && _owner != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Owner"));
                }
                return _owner;
            }
        }

        /// <summary>
        /// Set while FitContentsOnLoad is subscribed to Loaded, so repeated FitContents calls
        /// before loading don't subscribe it more than once.
        /// </summary>
        private bool _willFitContentsOnLoad;

        /// <summary>
        /// Rebuilt by UpdateVisibleCells in the same order as ItemsPanel.Children;
        /// ApplySearchPreview walks it.
        /// </summary>
        public List<Cell> VisibleCells { get; private set; }

        public object[] View
        {
            get { return (object[])GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(object[]), typeof(Column),
                new PropertyMetadata(null));

        public event PropertyChangedEventHandler PropertyChanged;

        public Column()
        {
            InitializeComponent();
            this.SizeChanged += Column_SizeChanged;
            VisibleCells = new List<Cell>();
            CellsContainer.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }
        
        /// <summary>
        /// Acts only once generation is complete, when the panel's children hold their cells.
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (CellsContainer.ItemContainerGenerator.Status ==
                GeneratorStatus.ContainersGenerated)
                UpdateVisibleCells();
        }

      
        /// <summary>
        /// Called when the column scrolls or is resized
        /// to update the collection of visible cells in the column.
        /// </summary>
        public void UpdateVisibleCells()
        {
            if (ItemsPanel == null)
                return;
            VisibleCells.Clear();
            // This is -1 if Variable is not in the owner's variable list.
            int columnIndex = Owner.Dataset.Variables.IndexOf(Variable);
            // GeneratorPosition(0, 0) is the first realized container, so this is the data row of
            // the first panel child. Later children are counted up from it: if item 40 is first
            // realized, the children get rows 40, 41, 42 and so on.
            int rowIndex = ItemsPanel.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(0, 0));
            for (int i = 0; i < ItemsPanel.Children.Count; i++)
            {
                var ContPres = ItemsPanel.Children[i] as ContentPresenter;
                var cell = ContPres.FindChild<Cell>();

                cell.CellInfo = new CellInfo(columnIndex, rowIndex++);

                cell.IsSelected = Owner.SelectedCells.Contains(cell.CellInfo);
              

                // Ensures Comments exists, so the Count check below cannot fail on a fresh cell.
                if (cell.Comments == null)
                    cell.Comments = new HashedObservableCollection<VariableComment>();
                var c = cell.Color;
                // An explicit cell color always wins. Otherwise the background is reset to white
                // only when the cell is neither selected nor flagged, leaving the background those
                // states set.
                if (cell.Color != Brushes.Transparent.Color)
                    cell.Background = new SolidColorBrush(cell.Color);
                else
                {
                    if (!cell.IsSelected && !cell.IsFlagged)
                        cell.Background = new SolidColorBrush(Brushes.White.Color);
                }
                cell.IsCommented = cell.Comments.Count > 0;
                
                if (cell.Owner == null)
                    cell.Owner = Owner;
                VisibleCells.Add(cell);

                // Only the column of the last variable gets a right border of 1; every other
                // column gets 0. Each branch replaces the Thickness only when the right edge
                // differs.
                if (Variable == Owner.Dataset.Variables[Owner.Dataset.Variables.Count - 1])
                {
                    if (cell.BorderThickness.Right == 0)
                        cell.BorderThickness = new Thickness(
                            cell.BorderThickness.Left,
                            cell.BorderThickness.Top,
                            1,
                            cell.BorderThickness.Bottom);
                }
                else
                {
                    if (cell.BorderThickness.Right != 0)
                        cell.BorderThickness = new Thickness(
                            cell.BorderThickness.Left,
                            cell.BorderThickness.Top,
                            0,
                            cell.BorderThickness.Bottom);
                }

                HighlightRowHeader(cell);
            }
            ApplySearchPreview(Owner.SearchBar.SearchInfo);
        }

        /// <summary>
        /// Row headers show 1-based row numbers, so header text "5" matches a cell with RowIndex 4.
        /// A selected cell marks its header. An unselected one clears the header only if no other
        /// selected cell lies in the same row. Any exception, such as header text that is not a
        /// number, is swallowed and leaves the remaining headers untouched.
        /// </summary>
        public void HighlightRowHeader(Cell cell)
        {
            try
            {
                foreach (var row in Owner.RowHeadersColumn.VisibleRowHeaders)
                {
                    int visi = Convert.ToInt32(row._default.Text) - 1;
                    if (cell.CellInfo.RowIndex == visi)
                    {
                        if (cell.IsSelected)
                        {
                            row.IsCellSelected = true;
                        }
                        else
                        {
                            bool flg = false;
                            foreach (var i in Owner.SelectedCells)
                            {
                                if (i.RowIndex == cell.CellInfo.RowIndex)
                                {
                                    flg = true;
                                    break;
                                }
                            }
                            if (!flg)
                            {
                                row.IsCellSelected = false;
                            }
                        }
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Covers only realized cells; cells created later get it from the next UpdateVisibleCells.
        /// </summary>
        public void ApplySearchPreview(SearchInfo Info)
        {
            foreach (var cell in VisibleCells)
            {
                cell.ApplySearchPreview(Info);
            }
        }

        /// <summary>
        /// Marking the event handled stops this column's own ScrollViewer from scrolling. The wheel
        /// delta goes to the grid's shared vertical scroll bar instead: a forward notch of +120
        /// lowers its Value by 120.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            Owner.VerticalScrollBar.Value -= e.Delta;
        }
        
        /// <summary>
        /// Column's actual width changed.
        /// </summary>
        void Column_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // MinWidth only grows here, so the column never shrinks below the widest width it has
            // had. For example, with ActualWidth 80 and MinWidth 60, MinWidth becomes 80, while a
            // later ActualWidth of 70 changes nothing.
            if (SizeMode != ColumnSizeMode.Dynamic &&
                SizeMode != ColumnSizeMode.Both)
                return;
            if (ActualWidth > MinWidth)
            {
                MinWidth = ActualWidth;
                // Failures here, such as Owner still being null, are ignored, and only the cache
                // write is skipped.
                try
                {
                    if (SizeMode == ColumnSizeMode.Both)
                        Owner.Cache.ColumnWidths[Variable] = MinWidth;
                }
                catch { }
            }
        }
        
        /// <summary>
        /// Gets a Cell instance if it is realized, using an index in the Variable.ValuesView.
        /// </summary>
        public Cell GetCellAtIndex(int Index)
        {
            // Index is an item index. The result is null whenever that item has no realized
            // container, for instance when it is scrolled out of view.
            var cont = CellsContainer.ItemContainerGenerator.ContainerFromIndex(Index) as ContentPresenter;
            if (cont == null)
                return null;
            return cont.FindChild<Cell>();
        }

        /// <summary>
        /// Gets a cells realized index (of all real children) by passing its instance.
        /// </summary>
        public int GetRealizedCellIndex(Cell Cell)
        {
            // Returns the position among realized panel children, not the data row, or -1 when the
            // cell is not among them.
            int res = -1;
            for (int i = 0; i < ItemsPanel.Children.Count; i++)
            {
                var cont = ItemsPanel.Children[i] as ContentPresenter;
                var cell = cont.FindChild<Cell>();
                if (cell == Cell)
                {
                    res = i;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Measures at most the first 150 values, using the font of Cell.DEF_CELL's text, and takes
        /// the widest. That width plus the cell's left and right padding and 5 is compared with the
        /// header's natural width, measured with unbounded space. For example, text width 42 with
        /// padding 4 and 4 gives 55, and a header of 60 yields 60.
        /// </summary>
        internal double CalculateWidth()
        {
            double max = 0;
            var typeface = new Typeface(Cell.DEF_CELL.TextChild.FontFamily,
                Cell.DEF_CELL.TextChild.FontStyle,
                Cell.DEF_CELL.TextChild.FontWeight,
                Cell.DEF_CELL.TextChild.FontStretch);
            foreach (string item in Variable.Values.Take(150).Select(vc => vc.ToString()))
            {
                var formatted = new FormattedText(item, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    typeface, Cell.DEF_CELL.TextChild.FontSize, Cell.DEF_CELL.TextChild.Foreground);
                max = Math.Max(max, formatted.Width);
            }
            Header.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            max = Math.Max(max + Cell.DEF_CELL.Padding.Left + Cell.DEF_CELL.Padding.Right + 5,
                Math.Max(0, Header.DesiredSize.Width));
            return max;
        }
        internal void FitContents()
        {
            // Invoke runs the body on the control's dispatcher and blocks until it finishes; the
            // returns below leave only this lambda.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The switch has only a default branch, so every variable type takes the same
                    // path.
                    switch (Variable.Type)
                    {
                        default:
                            if (SizeMode != ColumnSizeMode.Dynamic &&
                                SizeMode != ColumnSizeMode.Both)
                                return;
                            if (_willFitContentsOnLoad)
                                return;                            
                            // Measuring is deferred until Loaded, and FitContentsOnLoad calls this
                            // method again then.
                            if (!IsLoaded)
                            {
                                _willFitContentsOnLoad = true;                                
                                Loaded += FitContentsOnLoad;
                                return;
                            }
                            double v;
                            // A cached width is reused as is. Otherwise MinWidth is reset to 0,
                            // the width is calculated and stored in the cache, and MinWidth then
                            // becomes that width.
                            if (!Owner.Cache.ColumnWidths.TryGetValue(Variable, out v))
                            {
                                MinWidth = 0;
                                v = Owner.Cache.ColumnWidths[Variable] = CalculateWidth();
                            }
                            MinWidth = v;
                            break;
                    }
                }
            ));
        }
        /// <summary>
        /// Unsubscribes first so it runs once per deferral, and clears the flag before calling
        /// FitContents, whose guard would otherwise return at once.
        /// </summary>
        private void FitContentsOnLoad(object sender, RoutedEventArgs e)
        {
            Loaded -= FitContentsOnLoad;
            _willFitContentsOnLoad = false;
            FitContents();
        }
    }
}
