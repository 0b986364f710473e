/*
 * Code-behind for the main window. It collapses or restores the left dock column as panes appear
 * and leave, hands dock-panel PreDock events to a bindable command, runs Ctrl-key shortcuts
 * against the selected dataset tab, and passes drags over the tab strip to the tab control's
 * DropCommand. The column's visibility, width and minimum width are announced through
 * INotifyPropertyChanged so XAML bindings can follow them. In this class only the GridUpdated
 * handler changes that visibility. Shortcuts are skipped while any popup is open, and the dock
 * overlay is destroyed once the window closes.
 */
using CommonWPF;
using CommonWPF.Views.Windows;
using Data_Viewer.ViewModels.Windows;
using DockableWindows;
using DockableWindows.Stashing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ChromeWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, so the first GridUpdated with no
        /// visible panes collapses the column.
        /// </summary>
        private Visibility _leftPanelVisibility;
        public Visibility LeftPanelVisibility
        {
            get { return _leftPanelVisibility; }
            // Also raises ColLeftPanelMinWidth, because that value is computed from visibility and
            // has no setter of its own to announce it.
            protected set 
            {
                _leftPanelVisibility = value;
                OnPropertyChanged("LeftPanelVisibility");
                OnPropertyChanged("ColLeftPanelMinWidth");
            }
        }

        private GridLength _colLeftPanelWidth;
        public GridLength ColLeftPanelWidth
        {
            get { return _colLeftPanelWidth; }
            set
            {
                _colLeftPanelWidth = value;
                OnPropertyChanged("ColLeftPanelWidth");
            }
        }

        /// <summary>
        /// Width restored when the column reappears: a fixed 250 pixels, not the half-star width
        /// used at startup.
        /// </summary>
        private GridLength _defaultColLeftPanelWidth;

        /// <summary>
        /// 50 while the panel is visible and 0 once collapsed, so a collapsed column can shrink to
        /// zero width.
        /// </summary>
        public double ColLeftPanelMinWidth 
        { 
            get { return LeftPanelVisibility == Visibility.Collapsed ? 0 : 50; } 
        }

        /// <summary>
        /// Defaults to null, in which case DockPanel_PreDock does nothing with the event.
        /// </summary>
        public static readonly DependencyProperty PreDockCommandProperty =
            DependencyProperty.Register("PreDockCommand",
                                        typeof(ICommand),
                                        typeof(MainWindow), new PropertyMetadata(null));

        public ICommand PreDockCommand
        {
            get { return (ICommand)GetValue(PreDockCommandProperty); }
            set { SetValue(PreDockCommandProperty, value); }
        }

        #region // CONSTRUCTORS
        public MainWindow()
        {
            InitializeComponent();

            _defaultColLeftPanelWidth = new GridLength(250, GridUnitType.Pixel);
            // Half a star: the pixel width this gives depends on the star values of the other
            // columns in the XAML grid.
            ColLeftPanelWidth = new GridLength(.5, GridUnitType.Star);

            this.LeftWindowDockPanel.GridUpdated += LeftWindowDockPanel_GridUpdated;

            // Both dock panels share one handler, so the command can tell them apart only by the
            // "Sender" entry it receives.
            this.RightWindowDockPanel.PreDock += DockPanel_PreDock;
            this.LeftWindowDockPanel.PreDock += DockPanel_PreDock;

            this.Closed += MainWindow_Closed;
            // PreviewKeyDown tunnels from the window downward, so these shortcuts are seen before
            // the focused control handles the key.
            this.PreviewKeyDown += MainWindow_KeyDown;
        }
        #endregion

        /// <summary>
        /// Popups render in their own HwndSource, so every current presentation source is walked,
        /// its root visual taken, and only those whose parent is a Popup with IsOpen true are kept.
        /// </summary>
        public static IEnumerable<Popup> GetOpenPopups()
        {
            return System.Windows.PresentationSource.CurrentSources
                .OfType<System.Windows.Interop.HwndSource>()
                .Select(h => h.RootVisual)
                .OfType<FrameworkElement>()
                .Select(f => f.Parent)
                .OfType<Popup>()
                .Where(p => p.IsOpen);
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // While a menu or other popup is open, keys go to it and are not also taken as
            // shortcuts.
            if (GetOpenPopups().Count() > 0)
                return;

            switch (e.Key)
            {
                case Key.Q:
                    // Either Ctrl key counts, and other modifiers are not checked, so Ctrl+Shift+Q
                    // also runs this.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {//default column color
                        Commands.StaticCommands.DefaultColorCellCommand.Execute(null);
                    }
                    break;
                case Key.W:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {//show hide autofilter row
                        // A direct cast: a selected tab of another type throws
                        // InvalidCastException instead of yielding null.
                        var DatasetTabItemVM = (ViewModels.Tabs.DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
                        // Nothing happens with no selected tab or while its dataset is still
                        // loading.
                        if (DatasetTabItemVM == null || DatasetTabItemVM.DataGridVM.Dataset.IsLoading)
                            return;
                        MainWindowVM.Instance.RibbonBarVM.ShowHideAutoFilterRow.Execute(null);
                    }
                    break;
                case Key.N:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {//add filter from menu
                        var DatasetTabItemVM = (ViewModels.Tabs.DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
                        // Ctrl+N and Ctrl+M both build a temporary CellsContextMenu over the
                        // current grid and call AddCellValueFilter, passing false here and true
                        // for Ctrl+M.
                        if (DatasetTabItemVM != null && DatasetTabItemVM.DataGridVM.Dataset.IsLoading)
                            return;
                        if (DatasetTabItemVM != null)
                        {
                            ViewModels.Grids.CellsContextMenu ContextMenu = new ViewModels.Grids.CellsContextMenu(DatasetTabItemVM.DataGridVM);
                            ContextMenu.AddCellValueFilter(false);
                        }
                    }
                    break;
                case Key.M:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        var DatasetTabItemVM = (ViewModels.Tabs.DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
                        if (DatasetTabItemVM != null && DatasetTabItemVM.DataGridVM.Dataset.IsLoading)
                            return;
                        if (DatasetTabItemVM != null)
                        {
                            ViewModels.Grids.CellsContextMenu ContextMenu = new ViewModels.Grids.CellsContextMenu(DatasetTabItemVM.DataGridVM);
                            ContextMenu.AddCellValueFilter(true);
                        }
                    }                    
                    break;
                case Key.O:
                    break;
                case Key.P:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Depth-first search below parent, which is not itself tested. It returns the first
        /// descendant of type T whose Name equals childName, the first T of any name when childName
        /// is null or empty, or null if none matches. A T whose name differs is not descended into,
        /// so a matching T nested inside another T is never found.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                T childType = child as T;
                if (childType == null)
                {
                    // Only children that are not T are searched recursively; the first hit ends
                    // the loop.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Each branch acts only when the pane count contradicts the current visibility, so
        /// repeated updates while visible with panes leave a width the user dragged untouched.
        /// Example: the last pane leaves, the count is 0, the column collapses to width 0; a pane
        /// returns, the count is 1, it comes back at 250 px.
        /// </summary>
        private void LeftWindowDockPanel_GridUpdated()
        {
            if (LeftPanelVisibility == Visibility.Visible)
            {
                if (LeftWindowDockPanel.VisibleChildren.Count == 0)
                {
                    LeftPanelVisibility = Visibility.Collapsed;
                    ColLeftPanelWidth = new GridLength(0);
                }
            }
            else
            {
                if (LeftWindowDockPanel.VisibleChildren.Count > 0)
                {
                    LeftPanelVisibility = Visibility.Visible;
                    ColLeftPanelWidth = _defaultColLeftPanelWidth;
                }
            }
        }

        /// <summary>
        /// Packs the five event arguments into one DataObject under the keys "Sender", "Source",
        /// "Index", "DockLoc" and "Args", so a single command parameter carries them all; the
        /// command runs only if set and its CanExecute accepts that object.
        /// </summary>
        private void DockPanel_PreDock(object Sender, 
                                       object Source, 
                                       int Index, 
                                       WindowDockIndicatorOverlay.DockLocation DockLoc, 
                                       WindowManager.WindowPaneDropArgs Args)
        {
            var dataObj = new DataObject();
            dataObj.SetData("Sender", Sender);
            dataObj.SetData("Source", Source);
            dataObj.SetData("Index", Index);
            dataObj.SetData("DockLoc", DockLoc);
            dataObj.SetData("Args", Args);

            if (PreDockCommand != null && PreDockCommand.CanExecute(dataObj))
            {
                PreDockCommand.Execute(dataObj);
            }
        }

        /// <summary>
        /// Files dragged over the dataset tabs are offered to the tab control's DropCommand.
        /// </summary>
        private void Tabs_DragOver(object sender, DragEventArgs e)
        {
            // The sender's DataContext must be a TabControlVM<TabItemVM>; if not, or if the
            // command declines, the drag shows the no-drop effect.
            ICommand drop = (((FrameworkElement)sender).DataContext as ViewModels.Tabs.TabControlVM<ViewModels.Tabs.TabItemVM>)?.DropCommand;
            if (drop == null || !drop.CanExecute(e))
                e.Effects = DragDropEffects.None;
        }

        private void Tabs_Drop(object sender, DragEventArgs e)
        {
            // CanExecute is asked again at drop time, since the drag state may differ from the
            // last DragOver.
            ICommand drop = (((FrameworkElement)sender).DataContext as ViewModels.Tabs.TabControlVM<ViewModels.Tabs.TabItemVM>)?.DropCommand;
            if (drop != null && drop.CanExecute(e))
                drop.Execute(e);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Tied to Closed so the overlay does not outlive its window.
            OverlayWindowManager.DestroyOverlay(this);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with literal property names, which must match the bound property names exactly.
        /// </summary>
        private void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropName));
            }
        }
    }
}
