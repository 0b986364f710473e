/*
 * Hosts a list of dockable items in a Grid named Container, keeping each item as a pair of
 * children: its content element at index 2i and a splitter at 2i+1. Changes to the Items
 * collection are mirrored into that pair list, and then UpdateGrid rebuilds the row or column
 * definitions, chosen by Orientation, from the children that are not collapsed. The panel
 * subscribes to a WindowManager's drag, leave and drop events. Dragging shows a dock indicator
 * overlay and a highlight. Dropping inserts the pane's DataContext into this panel's Items, or
 * through DockToParent into a new sibling panel in the enclosing WindowDockPanel. PaneUnderCursor
 * and the overlay are state shared by the drag and drop handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using Microsoft.Win32;

namespace DockableWindows {
    /// <summary>
    /// Interaction logic for WindowDockPanel.xaml
    /// </summary>
    public partial class WindowDockPanel : UserControl, INotifyPropertyChanged {
        #region "Declarations"
        /// <summary>
        /// Items has no default value, so it is null until set; setting it goes through
        /// ItemsChangedCallback, which moves the CollectionChanged subscription and rebuilds the
        /// children.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<Object>), typeof(WindowDockPanel), new PropertyMetadata(new PropertyChangedCallback(ItemsChangedCallback)));
        /// <summary>
        /// Raised from ItemsChangedCallback after the children have been rebuilt for a new Items
        /// collection.
        /// </summary>
        public event PropertyChangedCallback ItemsPropertyChanged;
        public ObservableCollection<Object> Items {
            get { return (ObservableCollection<Object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// When set, CreatePane loads every new content element from this template; when null,
        /// items that are FrameworkElements are hosted directly and other items get a new
        /// WindowPane.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(WindowDockPanel), new PropertyMetadata());
        public DataTemplate ItemTemplate {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Defaults to WindowManager.Default; the change callback moves the drag, leave and drop
        /// subscriptions from the old manager to the new one.
        /// </summary>
        public static readonly DependencyProperty WindowManagerProperty = DependencyProperty.Register("WindowManager", typeof(WindowManager), typeof(WindowDockPanel), new UIPropertyMetadata(WindowManager.Default, new PropertyChangedCallback(WindowManagerPropertyChanged)));

        /// <summary>
        /// Overlay shown over this panel while a pane is dragged across it; its DockIndicatorOver
        /// tells the drop handler which dock location was chosen. It is replaced when
        /// IndicatorOverlayTemplate changes.
        /// </summary>
        private WindowDockIndicatorOverlay _dockIndicatorOverlay;
        public WindowManager WindowManager {
            get { return (WindowManager)GetValue(WindowManagerProperty); }
            set {
                WindowManagerPropertyChanged(this, new DependencyPropertyChangedEventArgs(WindowManagerProperty, WindowManager, value));
                SetValue(WindowManagerProperty, value);
            }
        }

        /// <summary>
        /// Vertical stacks items in rows and horizontal stacks them in columns; the value also
        /// picks the splitter template and decides which dock locations stay in this panel and
        /// which go to the parent.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WindowDockPanel), new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OrientationPropertyChanged)));
        public Orientation Orientation {
            get { return (Orientation)GetValue(OrientationProperty); }
            set {
                OrientationPropertyChanged(this, new DependencyPropertyChangedEventArgs(WindowDockPanel.OrientationProperty, Orientation, value));
                SetValue(OrientationProperty, value);
            }
        }

        public static readonly DependencyProperty VerticalSplitterTemplateProperty = DependencyProperty.Register("VerticalSplitterTemplate", typeof(DataTemplate), typeof(WindowDockPanel), new PropertyMetadata());
        public DataTemplate VerticalSplitterTemplate {
            get { return (DataTemplate)GetValue(VerticalSplitterTemplateProperty); }
            set { SetValue(VerticalSplitterTemplateProperty, value); }
        }

        /// <summary>
        /// When true, UpdateGrid collapses the panel once no child is visible, and
        /// Items_CollectionChanged removes an emptied panel's DataContext from its parent's Items.
        /// </summary>
        public static readonly DependencyProperty RemoveIfEmptyProperty = DependencyProperty.Register("RemoveIfEmpty", typeof(bool), typeof(WindowDockPanel), new PropertyMetadata(true));
        public bool RemoveIfEmpty {
            get { return (bool)GetValue(RemoveIfEmptyProperty); }
            set { SetValue(RemoveIfEmptyProperty, value); }
        }

        public static readonly DependencyProperty HorizontalSplitterTemplateProperty = DependencyProperty.Register("HorizontalSplitterTemplate", typeof(DataTemplate), typeof(WindowDockPanel), new PropertyMetadata());
        public DataTemplate HorizontalSplitterTemplate {
            get { return (DataTemplate)GetValue(HorizontalSplitterTemplateProperty); }
            set { SetValue(HorizontalSplitterTemplateProperty, value); }
        }

        /// <summary>
        /// Changing it loads a new overlay from the template and refreshes which docks it shows; a
        /// null value keeps the current overlay.
        /// </summary>
        public static readonly DependencyProperty IndicatorOverlayTemplateProperty = DependencyProperty.Register("IndicatorOverlayTemplate", typeof(DataTemplate), typeof(WindowDockPanel), new PropertyMetadata(new PropertyChangedCallback(IndicatorOverlayTemplatePropertyChanged)));
        public DataTemplate IndicatorOverlayTemplate {
            get { return (DataTemplate)GetValue(IndicatorOverlayTemplateProperty); }
            set { SetValue(IndicatorOverlayTemplateProperty, value); }
        }

        /// <summary>
        /// When false, the drag, leave and drop handlers return at once, so this panel shows no
        /// overlay and docks nothing.
        /// </summary>
        public static readonly DependencyProperty IsDroppingEnabledProperty = DependencyProperty.Register("IsDroppingEnabled", typeof(bool), typeof(WindowDockPanel), new PropertyMetadata(true));
        public bool IsDroppingEnabled {
            get { return (bool)GetValue(IsDroppingEnabledProperty); }
            set { SetValue(IsDroppingEnabledProperty, value); }
        }

        /// <summary>
        /// Minimum height of content rows, default 15; UpdateGrid applies it to the rows it adds,
        /// and the change callback applies it to every existing row.
        /// </summary>
        public static readonly DependencyProperty MinRowHeightProperty = DependencyProperty.Register("MinRowHeight", typeof(int), typeof(WindowDockPanel), new PropertyMetadata(15, new PropertyChangedCallback(MinRowHeightPropertyChanged)));
        public int MinRowHeight {
            get { return (int)GetValue(MinRowHeightProperty); }
            set { SetValue(MinRowHeightProperty, value); }
        }

        public static readonly DependencyProperty MinColWidthProperty = DependencyProperty.Register("MinColWidth", typeof(int), typeof(WindowDockPanel), new PropertyMetadata(15, new PropertyChangedCallback(MinColWidthPropertyChanged)));
        public int MinColWidth {
            get { return (int)GetValue(MinColWidthProperty); }
            set { SetValue(MinColWidthProperty, value); }
        }

        /// <summary>
        /// Content and splitter elements that UpdateGrid found not collapsed, in grid order; an
        /// element's position in this list is its row or column index.
        /// </summary>
        public List<UIElement> VisibleChildren { get; protected set; }
        /// <summary>
        /// Set by manager_WindowDrag to the pane under the cursor, or null, and read by
        /// manager_WindowDrop to pick the insertion index.
        /// </summary>
        protected WindowPane PaneUnderCursor { get; set; }
        #endregion

        #region "Constructor"
        public WindowDockPanel() {
            InitializeComponent();

            // Must exist before any Items change, since UpdateGrid clears and fills it.
            VisibleChildren = new List<UIElement>();

            // Assigning through the property setter runs WindowManagerPropertyChanged directly,
            // which subscribes this panel to the default manager's events; a default metadata
            // value alone raises no change callback.
            WindowManager = WindowManager.Default;

            // At construction this template is normally unset, so a 100 by 100 default overlay is
            // used; a template assigned later replaces it through
            // IndicatorOverlayTemplatePropertyChanged.
            if (IndicatorOverlayTemplate != null)
                _dockIndicatorOverlay = (WindowDockIndicatorOverlay)IndicatorOverlayTemplate.LoadContent();
            else
                _dockIndicatorOverlay = new WindowDockIndicatorOverlay() {
                    Width = 100,
                    Height = 100
                };
        }
        #endregion

        #region "Event Handlers, etc."
        /// <summary>
        /// Applies the new minimum to every row already in Container, splitter rows included, while
        /// UpdateGrid sets it only on rows it adds at even loop steps.
        /// </summary>
        static void MinRowHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            WindowDockPanel Pane = (WindowDockPanel)d;
            foreach (RowDefinition Row in Pane.Container.RowDefinitions) {
                Row.MinHeight = (int)e.NewValue;
            }
        }

        static void MinColWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            WindowDockPanel Pane = (WindowDockPanel)d;
            foreach (ColumnDefinition Col in Pane.Container.ColumnDefinitions) {
                Col.MinWidth = (int)e.NewValue;
            }
        }

        static void IndicatorOverlayTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var _this = d as WindowDockPanel;
            if (_this == null || e.NewValue == null)
                return;
            _this._dockIndicatorOverlay = (WindowDockIndicatorOverlay)((DataTemplate)e.NewValue).LoadContent();
            _this.UpdateIndicatorVisibility();
        }
        /// <summary>
        /// Raised at the end of every UpdateGrid call, including the early return for an empty
        /// Container.
        /// </summary>
        public event Action GridUpdated;

        /// <summary>
        /// Mirrors one collection change into Container, where item i owns children 2i and 2i+1,
        /// then prunes an emptied panel and refreshes the layout and the visible docks.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    Insert(e.NewStartingIndex, e.NewItems.OfType<Object>().ToArray());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Remove(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace keeps the existing elements and only swaps their DataContext.
                    Replace(e.OldStartingIndex, e.NewItems.OfType<Object>().ToArray());
                    break;
                case NotifyCollectionChangedAction.Move:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Reset();
                    break;
            }

            WindowDockPanel ParentItemsControl = this.FindParent<WindowDockPanel>();

            // An emptied panel asks its parent to drop it by removing its own DataContext from the
            // parent's Items. The parent must hold more than one item, so this never empties the
            // parent. Example: a parent with items [X, this] whose child loses its last item is
            // left with [X].
            if (RemoveIfEmpty && Items.Count == 0 && ParentItemsControl != null && ParentItemsControl.Items.Count > 1) {
                ParentItemsControl.Items.Remove(this.DataContext);
            }

            // Layout runs after the pair list is consistent again, since UpdateGrid reads the
            // children in pairs.
            UpdateGrid();
            UpdateIndicatorVisibility();
        }

        /// <summary>
        /// Moves the three handlers from the old manager to the new one, so this panel only
        /// receives drag events from the current manager.
        /// </summary>
        static private void WindowManagerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var _this = d as WindowDockPanel;
            if (_this == null)
                return;

            if (e.OldValue != null) {
                var mgr = (WindowManager)e.OldValue;
                mgr.WindowDrop -= _this.manager_WindowDrop;
                mgr.WindowLeave -= _this.manager_WindowLeave;
                mgr.WindowDrag -= _this.manager_WindowDrag;
            }

            if (e.NewValue != null) {
                var mgr = (WindowManager)e.NewValue;
                mgr.WindowDrop += _this.manager_WindowDrop;
                mgr.WindowLeave += _this.manager_WindowLeave;
                mgr.WindowDrag += _this.manager_WindowDrag;
            }
        }

        /// <summary>
        /// Each splitter at an odd child index is replaced by one built for the new orientation,
        /// and then the grid is rebuilt as rows or columns.
        /// </summary>
        static private void OrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var _this = d as WindowDockPanel;
            if (_this == null || e.OldValue == e.NewValue)
                return;

            for (var i = 1; i < _this.Container.Children.Count; i += 2) {
                _this.Container.Children.RemoveAt(i);
                _this.Container.Children.Insert(i, _this.CreateSplitter());
            }

            _this.UpdateGrid();
            _this.UpdateIndicatorVisibility();
        }

        /// <summary>
        /// Runs on every drag step of any pane that the manager reports.
        /// </summary>
        private void manager_WindowDrag(WindowPane Sender)  {
            if (!IsEnabled || !IsDroppingEnabled || !IsLoaded)
                return;

            // A pane frozen to a specific panel is only offered to that panel.
            if (Sender.DockPanelFreeze != null && Sender.DockPanelFreeze != this)
                return;

            // Cursor position relative to this panel's top left corner in screen coordinates; the
            // strict comparisons exclude the exact edges.
            var pos = NativeMethods.GetMousePosition();
            Vector relpos = pos - this.PointToScreen(new Point(0, 0));
            if (relpos.X > 0 && relpos.Y > 0 && relpos.X < ActualWidth && relpos.Y < ActualHeight) {
                PaneUnderCursor = GetWindowPaneUnderCursor();
                // The overlay targets the pane under the cursor, or the whole panel when the
                // cursor is over no pane.
                FrameworkElement root = PaneUnderCursor ?? (FrameworkElement)this;
                if (Orientation == System.Windows.Controls.Orientation.Vertical) {
                    this.WindowManager.ShowOverlay(root, _dockIndicatorOverlay);
                } else {
                    this.WindowManager.ShowOverlay(root, _dockIndicatorOverlay);
                }
                // Top, Bottom and Center highlight parts of the whole panel, while Left and Right
                // highlight halves of root. Example: a 400 by 300 panel highlights y 150 to 300
                // for Bottom.
                if (_dockIndicatorOverlay.DockIndicatorOver != null) {
                    switch (_dockIndicatorOverlay.DockIndicatorOver.DockLocation) {
                        case WindowDockIndicatorOverlay.DockLocation.Top:
                            WindowManager.ShowHighlight(this, 0, 0, this.ActualWidth, this.ActualHeight / 2);
                            break;
                        case WindowDockIndicatorOverlay.DockLocation.Bottom:
                            WindowManager.ShowHighlight(this, 0, this.ActualHeight / 2, this.ActualWidth, this.ActualHeight / 2);
                            break;
                        case WindowDockIndicatorOverlay.DockLocation.Left:
                            WindowManager.ShowHighlight(root, 0, 0, root.ActualWidth / 2, root.ActualHeight);
                            break;
                        case WindowDockIndicatorOverlay.DockLocation.Right:
                            WindowManager.ShowHighlight(root, root.ActualWidth / 2, 0, root.ActualWidth / 2, root.ActualHeight);
                            break;
                        case WindowDockIndicatorOverlay.DockLocation.Center:
                            WindowManager.ShowHighlight(this, 0, 0, this.ActualWidth, this.ActualHeight);
                            break;
                    }
                } else {
                    WindowManager.HideHighlight();
                }
                return;
            }

            // Outside the panel, the overlay is hidden only if it is this panel's own, so an
            // overlay that another panel is showing stays.
            if (WindowManager.CurrentOverlay == _dockIndicatorOverlay) {
                WindowManager.HideOverlay();
            }            
        }

        #region Dependency Properties Change Handlers

        /// <summary>
        /// Subscribes the panel to the new collection and unsubscribes it from the old one, then
        /// rebuilds Container from scratch, since the existing children belong to the previous
        /// collection.
        /// </summary>
        private static void ItemsChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args) {
            WindowDockPanel w = depObj as WindowDockPanel;
            if (w == null) return;

            if (args.NewValue != null) {
                ((ObservableCollection<Object>)(args.NewValue)).CollectionChanged += new NotifyCollectionChangedEventHandler(w.Items_CollectionChanged);
            }

            if (args.OldValue != args.NewValue && args.OldValue != null) {
                ((ObservableCollection<Object>)(args.OldValue)).CollectionChanged -= new NotifyCollectionChangedEventHandler(w.Items_CollectionChanged);
            }

            w.Reset();
            w.UpdateGrid();
            w.UpdateIndicatorVisibility();

            if (w.ItemsPropertyChanged != null) {
                w.ItemsPropertyChanged(depObj, args);
            }
            // Raised in addition to ItemsPropertyChanged for bindings that listen through
            // INotifyPropertyChanged.
            w.OnPropertyChanged("Items");
        }
        #endregion

        #endregion

        #region "Methods"

        /// <summary>
        /// Every panel subscribed to the manager receives the drop. A panel whose overlay has a
        /// hovered indicator docks the pane and sets Args.Handled, and handlers that run after it
        /// return at the guard below.
        /// </summary>
        private void manager_WindowDrop(WindowManager.WindowPaneDropArgs Args) {
            if (!IsEnabled || !IsDroppingEnabled)
                return;

            if (_dockIndicatorOverlay.DockIndicatorOver == null || Args.Handled)
                return;

            // The pane's floating window is destroyed before the target is known, so it is gone
            // even when a PreDock handler takes over.
            Args.WindowPane.IsAttaching = true;
            Args.WindowPane.DestroyWindow();

            // Locations along the orientation insert into this panel before the pane under the
            // cursor or after it; locations across it dock into the parent, with 0 meaning before
            // this panel and 1 after. Example: a vertical panel [A, B, C] with the cursor on B and
            // Bottom chosen gives 2, between B and C. With no pane under the cursor, Bottom
            // appends at Items.Count.
            int TargetIndex = -1;
            switch (_dockIndicatorOverlay.DockIndicatorOver.DockLocation) {
                case WindowDockIndicatorOverlay.DockLocation.Top:
                    if (Orientation != System.Windows.Controls.Orientation.Vertical)
                        TargetIndex = 0;
                    else
                        TargetIndex = this.PaneUnderCursor == null ? 0 : Items.IndexOf(this.PaneUnderCursor.DataContext);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Left:
                    if (Orientation == System.Windows.Controls.Orientation.Vertical)
                        TargetIndex = 0;
                    else
                        TargetIndex = this.PaneUnderCursor == null ? 0 : Items.IndexOf(this.PaneUnderCursor.DataContext);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Bottom:
                    if (Orientation != System.Windows.Controls.Orientation.Vertical)
                        TargetIndex = 1;
                    else
                        TargetIndex = this.PaneUnderCursor == null ? Items.Count : Items.IndexOf(this.PaneUnderCursor.DataContext) + 1;
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Right:
                    if (Orientation == System.Windows.Controls.Orientation.Vertical)
                        TargetIndex = 1;
                    else
                        TargetIndex = this.PaneUnderCursor == null ? Items.Count : Items.IndexOf(this.PaneUnderCursor.DataContext) + 1;
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Center:
                    TargetIndex = 0;
                    break;
            }

            // PreDock is raised on this panel and then on each enclosing WindowDockPanel, with
            // Sender as the panel raising it and Source as this panel, until a handler sets
            // Args.Handled.
            WindowDockPanel sender = this;
            do {
                if (sender.PreDock != null)
                    sender.PreDock(sender, this, TargetIndex, _dockIndicatorOverlay.DockIndicatorOver.DockLocation, Args);

                sender = sender.FindParent<WindowDockPanel>();
            } while (Args.Handled == false && sender != null);

            if (Args.Handled)
                return;

            // Mirrors the index switch above: the location and orientation pairs that produced a
            // relative index call DockToParent, and the others insert into this panel.
            switch (_dockIndicatorOverlay.DockIndicatorOver.DockLocation) {
                case WindowDockIndicatorOverlay.DockLocation.Top:
                    if (Orientation != System.Windows.Controls.Orientation.Vertical)
                        DockToParent(TargetIndex, Args.WindowPane);
                    else
                        DockWindowPane(TargetIndex, Args.WindowPane);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Left:
                    if (Orientation == System.Windows.Controls.Orientation.Vertical)
                        DockToParent(TargetIndex, Args.WindowPane);
                    else
                        DockWindowPane(TargetIndex, Args.WindowPane);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Bottom:
                    if (Orientation != System.Windows.Controls.Orientation.Vertical)
                        DockToParent(TargetIndex, Args.WindowPane);
                    else
                        DockWindowPane(TargetIndex, Args.WindowPane);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Right:
                    if (Orientation == System.Windows.Controls.Orientation.Vertical)
                        DockToParent(TargetIndex, Args.WindowPane);
                    else
                        DockWindowPane(TargetIndex, Args.WindowPane);
                    break;
                case WindowDockIndicatorOverlay.DockLocation.Center:
                    DockWindowPane(TargetIndex, Args.WindowPane);
                    break;
            }

            // Marks the drop as done, so other panels subscribed to the same manager skip it.
            Args.Handled = true;
        }

        /// <summary>
        /// When a pane leaves, only this panel's own overlay is hidden.
        /// </summary>
        private void manager_WindowLeave(WindowPane arg1, Window arg2)  {
            if (!IsEnabled || !IsDroppingEnabled)
                return;
            
            if (WindowManager.CurrentOverlay == _dockIndicatorOverlay) {
                WindowManager.HideOverlay();
            }
        }

        /// <summary>
        /// Chooses which dock targets the overlay offers. An empty panel offers only Center, which
        /// inserts at index 0. Otherwise Center is hidden, the docks matching Orientation are
        /// shown, and the other pair is shown only when there is an enclosing WindowDockPanel,
        /// since DockToParent throws without one.
        /// </summary>
        private void UpdateIndicatorVisibility() {
            WindowDockPanel d = this.FindParent<WindowDockPanel>();

            if (Items == null || Items.Count == 0) {
                _dockIndicatorOverlay.HorizontalDocksVisibility = Visibility.Collapsed;
                _dockIndicatorOverlay.VerticalDocksVisibility = Visibility.Collapsed;
                _dockIndicatorOverlay.CenterDockVisibility = Visibility.Visible;
                return;
            }

            _dockIndicatorOverlay.CenterDockVisibility = Visibility.Collapsed;

            if (Orientation == System.Windows.Controls.Orientation.Vertical) {
                _dockIndicatorOverlay.VerticalDocksVisibility = Visibility.Visible;
                _dockIndicatorOverlay.HorizontalDocksVisibility =
                    d == null ? Visibility.Collapsed : Visibility.Visible;
            } else {
                _dockIndicatorOverlay.HorizontalDocksVisibility = Visibility.Visible;
                _dockIndicatorOverlay.VerticalDocksVisibility =
                    d == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Handlers may set Args.Handled to stop both the default docking and the walk up through
        /// the enclosing panels.
        /// </summary>
        public delegate void PreDockAction(Object Sender, Object Source, int Index, WindowDockIndicatorOverlay.DockLocation DockLoc, WindowManager.WindowPaneDropArgs Args);
        public event PreDockAction PreDock;

        /// <summary>
        /// Creates a new sibling of this panel in the parent and docks the pane into it. Example:
        /// with this panel at parent index 3 and RelIndex 1, the new item is inserted at 4.
        /// </summary>
        private void DockToParent(int RelIndex, WindowPane Pane) {
            WindowDockPanel ParentDock = this.FindParent<WindowDockPanel>();
            if (ParentDock == null)
                throw new InvalidOperationException("Trying to dock window pane to parent but no parent of type DockableWindows.WindowDockPanel exists");

            // The new item is a fresh instance of this panel's DataContext type, so that type
            // needs a public parameterless constructor.
            Object obj = Activator.CreateInstance(this.DataContext.GetType());
            int index = ParentDock.Items.IndexOf(this.DataContext);
            if (index == -1)
                throw new InvalidOperationException("Unable to dock to ParentWindowDockPanel.  It does not contain this dock panel");

            // The parent's CollectionChanged handler builds the element for obj during this call,
            // so GetControlByDataContext can find it on the next line; the parent must produce a
            // WindowDockPanel for obj.
            ParentDock.Items.Insert(index + RelIndex, obj);

            WindowDockPanel TempDock = ParentDock.GetControlByDataContext(obj) as WindowDockPanel;
            // The pane is docked only once the new panel has loaded, and the handler removes
            // itself so it runs a single time. If no Items were bound by then, an empty collection
            // is set, which subscribes the panel through ItemsChangedCallback.
            RoutedEventHandler OnTempDockLoaded = null;
            OnTempDockLoaded = (object sender, RoutedEventArgs e) => {
                TempDock.Loaded -= OnTempDockLoaded;
                if (TempDock.Items == null)
                    TempDock.SetValue(WindowDockPanel.ItemsProperty, new ObservableCollection<object>());

                TempDock.DockWindowPane(0, Pane);
            };
            TempDock.Loaded += OnTempDockLoaded;
        }

        /// <summary>
        /// Replaces Pane's item with a new nested panel that holds Pane and SiblingPane in the
        /// given orientation.
        /// </summary>
        private void TransformToDockPanel(WindowPane Pane, WindowPane SiblingPane, Orientation Orientation) {
            Items.Remove(Pane.DataContext);

            WindowDockPanel Dock = new WindowDockPanel();
            Dock.Orientation = Orientation;
            Dock.Items.Add(Pane);
            Dock.Items.Add(SiblingPane);

            // ItemTemplate is cleared while the panel is added, so CreatePane hosts the panel
            // itself as a FrameworkElement instead of loading the template; the template is
            // restored afterwards.
            lock (ItemTemplate) {
                DataTemplate temp = ItemTemplate;
                ItemTemplate = null;
                Items.Add(Dock);
                ItemTemplate = temp;
            }
        }

        /// <summary>
        /// Only the DataContext is inserted, and the CollectionChanged handler then creates the
        /// hosting element, so Window itself is not reused when ItemTemplate is set.
        /// </summary>
        public void DockWindowPane(int Index, WindowPane Window) {
            Items.Insert(Index, Window.DataContext);
        }

        /// <summary>
        /// Inserts in reverse so that every pair can go to the same child index and the final order
        /// still matches. Example: [A, B] at Index 1 puts B at children 2 and 3, then A at 2 and 3,
        /// which pushes B to 4 and 5.
        /// </summary>
        private void Insert(int Index, params object[] Items) {
            for (int i = Items.Length - 1; i >= 0; i--) {
                FrameworkElement Content;
                FrameworkElement Splitter;

                CreatePane(Items[i], out Content, out Splitter);

                Container.Children.Insert(Index * 2, Content);
                Container.Children.Insert((Index * 2) + 1, Splitter);
            }
        }

        /// <summary>
        /// Each item owns two children, so removing item 1 with Count 1 removes children 2 and 3.
        /// </summary>
        private void Remove(int Index, int Count) {
            Container.Children.RemoveRange(Index * 2, Count * 2);
        }

        /// <summary>
        /// Example: replacing item 2 sets the DataContext of child 4, and its splitter at child 5
        /// stays as it is.
        /// </summary>
        private void Replace(int Index, params object[] NewItems) {
            for (int x = 0; x < NewItems.Length; x++) {
                ((FrameworkElement)Container.Children[(Index + x) * 2]).DataContext = NewItems[x];
            }
        }

        /// <summary>
        /// The two removals at the same index take the content and then its splitter, which has
        /// shifted into that place. Inserting the splitter and then the content at the new position
        /// leaves the content first. NewIndex refers to the list after the removal, as in the
        /// collection's Move.
        /// </summary>
        private void Move(int OldIndex, int NewIndex) {
            OldIndex = OldIndex * 2;
            NewIndex = NewIndex * 2;

            FrameworkElement Content = (FrameworkElement)Container.Children[OldIndex];
            FrameworkElement SplitterItem = (FrameworkElement)Container.Children[OldIndex + 1];

            Container.Children.RemoveAt(OldIndex);
            Container.Children.RemoveAt(OldIndex);

            Container.Children.Insert(NewIndex, SplitterItem);
            Container.Children.Insert(NewIndex, Content);
        }

        /// <summary>
        /// Used whenever the whole collection changes; a null Items leaves Container empty.
        /// </summary>
        private void Reset() {
            Container.Children.Clear();
            if (Items != null) Insert(0, Items.ToArray());            
        }

        /// <summary>
        /// Rebuilds the grid definitions from the visible children, using star sizes for content,
        /// Auto for splitters, and zero for the final splitter so nothing trails the last item.
        /// Example: two visible items give four children and rows Star, Auto, Star, 0.
        /// </summary>
        public void UpdateGrid() {
            var g = Container;
            if (g.Children.Count == 0) {
                this.VisibleChildren.Clear();
                if (this.GridUpdated != null)
                    this.GridUpdated();
                return;
            }

            this.VisibleChildren.Clear();
            for (int x = 0; x < g.Children.Count; x++) {
                // A collapsed content element also collapses its splitter and skips it; any other
                // child, including one that was Hidden, is made Visible.
                if (x % 2 == 0 && g.Children[x].Visibility == System.Windows.Visibility.Collapsed) {
                    g.Children[x + 1].Visibility = System.Windows.Visibility.Collapsed;
                    x++;
                } else {
                    g.Children[x].Visibility = System.Windows.Visibility.Visible;
                    this.VisibleChildren.Add(g.Children[x]);
                }
            }
            if (this.VisibleChildren.Count == 0 && RemoveIfEmpty) {
                this.Visibility = System.Windows.Visibility.Collapsed;
            } else {
                this.Visibility = System.Windows.Visibility.Visible;
            }

            if (Orientation == System.Windows.Controls.Orientation.Vertical) {
                g.ColumnDefinitions.Clear();

                // Adds definitions, or removes them from the front, until their count equals the
                // number of visible children; sizes are then assigned below by position.
                int RowMod = this.VisibleChildren.Count - g.RowDefinitions.Count;
                for (int i = 0; i < Math.Abs(RowMod); i++) {
                    if (RowMod > 0) {
                        RowDefinition r = new RowDefinition();
                        if (i % 2 == 0)
                            r.MinHeight = MinRowHeight;
                        g.RowDefinitions.Add(r);
                    } else {
                        g.RowDefinitions.RemoveAt(0);
                    }
                }

                for (int x = 0; x < this.VisibleChildren.Count; x++) {
                    Grid.SetRow(this.VisibleChildren[x] as FrameworkElement, x);
                    if (x % 2 != 0) {
                        if (x == this.VisibleChildren.Count - 1) {
                            g.RowDefinitions[x].Height = new GridLength(0);
                        } else {
                            g.RowDefinitions[x].Height = new GridLength(1, GridUnitType.Auto);
                        }
                    } else {
                        g.RowDefinitions[x].Height = new GridLength(1, GridUnitType.Star);
                    }
                }
            }
            else {
                // Same steps as the vertical branch, using columns, MinColWidth and widths.
                g.RowDefinitions.Clear();

                int RowMod = this.VisibleChildren.Count - g.ColumnDefinitions.Count;
                for (int i = 0; i < Math.Abs(RowMod); i++) {
                    if (RowMod > 0) {
                        ColumnDefinition r = new ColumnDefinition();
                        if (i % 2 == 0)
                            r.MinWidth = MinColWidth;
                        g.ColumnDefinitions.Add(r);
                    } else {
                        g.ColumnDefinitions.RemoveAt(0);
                    }
                }

                for (int x = 0; x < this.VisibleChildren.Count; x++) {
                    Grid.SetColumn(this.VisibleChildren[x] as FrameworkElement, x);
                    if (x % 2 != 0) {
                        if (x == this.VisibleChildren.Count - 1) {
                            g.ColumnDefinitions[x].Width = new GridLength(0);
                        } else {
                            g.ColumnDefinitions[x].Width = new GridLength(1, GridUnitType.Auto);
                        }
                    } else {
                        g.ColumnDefinitions[x].Width = new GridLength(1, GridUnitType.Star);
                    }
                }
            }
            if (this.GridUpdated != null)
                this.GridUpdated();
        }

        /// <summary>
        /// Refreshes nested panels first, checking only content positions, so each child's layout
        /// is current before this panel's own.
        /// </summary>
        public void UpdateAllGrids() {
            for (int x = 0; x < Container.Children.Count; x += 2) {
                if (Container.Children[x] is WindowDockPanel)
                    ((WindowDockPanel)Container.Children[x]).UpdateAllGrids();
            }

            UpdateGrid();
        }

        /// <summary>
        /// With no template, an item that is already a FrameworkElement is hosted directly and
        /// becomes its own DataContext; any other item is wrapped in a new WindowPane.
        /// </summary>
        private void CreatePane(Object DataContext, out FrameworkElement Window, out FrameworkElement Splitter) {
            if (ItemTemplate == null) {
                if (DataContext is FrameworkElement)
                    Window = (FrameworkElement)DataContext;
                else
                    Window = new WindowPane();
            } else {
                Window = (FrameworkElement)ItemTemplate.LoadContent();
            }

            Window.DataContext = DataContext;

            Splitter = CreateSplitter();
        }

        /// <summary>
        /// Without a template for the current orientation, a 5 pixel GridSplitter is built that
        /// resizes the content rows or columns on either side of it.
        /// </summary>
        private FrameworkElement CreateSplitter() {
            FrameworkElement Splitter;
            DataTemplate SplitterTemplate = Orientation == System.Windows.Controls.Orientation.Vertical ? VerticalSplitterTemplate : HorizontalSplitterTemplate;
            if (SplitterTemplate == null) {
                if (Orientation == System.Windows.Controls.Orientation.Vertical) {
                    Splitter = new GridSplitter() { ResizeDirection = GridResizeDirection.Rows, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, Height = 5, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
                } else {
                    Splitter = new GridSplitter() { ResizeDirection = GridResizeDirection.Columns, VerticalAlignment = System.Windows.VerticalAlignment.Stretch, Width = 5, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
                }
            } else {
                Splitter = (FrameworkElement)SplitterTemplate.LoadContent();
            }
            return Splitter;
        }

        /// <summary>
        /// Scans only the even content indexes and compares DataContext by reference; returns the
        /// first match, or null.
        /// </summary>
        public FrameworkElement GetControlByDataContext(object DataContext) {
            for (int x = 0; x < Container.Children.Count; x += 2) {
                FrameworkElement Child = Container.Children[x] as FrameworkElement;
                if (Child != null && Child.DataContext == DataContext)
                    return Child;
            }
            return null;
        }
        
        /// <summary>
        /// Recursively find a WindowPane in the dock panel that is under the mouse cursor.
        /// </summary>
        /// <returns>The WindowPane under the cursor or null if there's none</returns>
        protected WindowPane GetWindowPaneUnderCursor() {
            // Cursor position measured from Container's top left, since the hit test in
            // GetElementUnderPoint takes a point relative to Container.
            Vector relpos = NativeMethods.GetMousePosition() - this.Container.PointToScreen(new Point(0, 0));
            Point p = new Point(relpos.X, relpos.Y);
            UIElement e = GetElementUnderPoint(p);

            WindowPane foundPane = e as WindowPane;
            if (foundPane != null)
                return foundPane;

            WindowDockPanel dock = e as WindowDockPanel;
            if (dock != null)
                return dock.GetWindowPaneUnderCursor();

            return null;
        }

        /// <summary>
        /// VisualTreeHelper.HitTest returns the topmost visual at the point, or null when nothing
        /// is hit; FindParent then maps that visual to a WindowPane.
        /// </summary>
        protected UIElement GetElementUnderPoint(Point position) {
            HitTestResult result = VisualTreeHelper.HitTest(Container, position);

            if (result != null) {
                return result.VisualHit.FindParent<WindowPane>();
            }

            return null;
        }

        #endregion

        #region "Implementation of INotifyPropertyChanged"
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String PropName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
        #endregion
    }
    /// <summary>
    /// Plain holder of an Items collection with a parameterless constructor, the shape DockToParent
    /// needs when it creates a new DataContext through Activator.CreateInstance.
    /// </summary>
    class WindowDockPanelViewModel {
        public ObservableCollection<Object> Items { get; set; }
    }
}
