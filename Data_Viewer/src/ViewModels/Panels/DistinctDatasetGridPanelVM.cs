/*
 * Pane view model for a grid showing a distinct view of a dataset. The user can turn that view
 * into a real project dataset, either with a command or by dragging the pane. During a drag,
 * OnDragStart places a drop-area overlay over the project explorer. LocationChanged then marks the
 * overlay as hovered while the mouse is inside it. OnDragStop removes the overlay, and on a drop
 * inside it adds the dataset, destroys the pane and shows the project pane. A separate command
 * adds or removes the project's DSTNCT column in the grid's dataset.
 */
using CommonWPF.Commands;
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views;
using Data_Viewer.Views.Windows;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Extensions;
using DataModel.Data.DataFiles.Variables;
using CommonWPF.Views.Messages;
using CommonWPF.Extensions;
using CommonWPF;
using DockableWindows;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Data_Viewer.ViewModels.Panels
{
    public class DistinctDatasetGridPanelVM : PaneVM<DistinctDatasetGridVM>
    {
        /// <summary>
        /// Set by ToggleDistinctColumn to the grid's dataset each time that method runs.
        /// </summary>
        private Dataset _dataset;

        public ICommand ConvertToRegularCommand { get; protected set; }

        private ICommand _toggleDistinctColumnCommand;
        public ICommand ToggleDistinctColumnCommand
        {
            get
            {
                // Created on first read and reused after that.
                return _toggleDistinctColumnCommand ?? (_toggleDistinctColumnCommand = new ExecuteCommands(param => this.ToggleDistinctColumn(), true));
            }
        }

        protected AddDistinctDatasetArea DistinctDatasetAreaButton { get; private set; }

        public DistinctDatasetGridPanelVM(DistinctDatasetGridVM InnerDataContext) : this("Distinct", InnerDataContext)
        {
        }

        public DistinctDatasetGridPanelVM(string Title, DistinctDatasetGridVM InnerDataContext)
        {
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;

            // Can run only while a project is loaded, because AddDistinctToProject reads Project.
            ConvertToRegularCommand = new DelegateCommand<object>(p => CoreVM.Instance.DataManager.Project != null,
                p => AddDistinctToProject());

            DistinctDatasetAreaButton = new AddDistinctDatasetArea();
            OnDragStartCommand = new DelegateCommand<WindowPane>(Pane =>
            {
                DockableWindows.WindowPane projPane = null;

                // The cast requires the application's main window to be a MainWindow.
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                // Finds the first pane in the left dock panel whose DataContext is a
                // ProjectExplorerPanelVM.
                foreach (object o in mainWindow.LeftWindowDockPanel.Items)
                {
                    WindowPane pane = (WindowPane)mainWindow.LeftWindowDockPanel.GetControlByDataContext(o);

                    if (pane.DataContext is Panels.ProjectExplorerPanelVM)
                    {
                        projPane = pane;
                        break;
                    }
                }

                Point p;
                double width;

                // If there is no usable project pane (missing, collapsed or narrower than 100),
                // the overlay goes at the left panel stash with width 220. Otherwise it is aligned
                // to the tree view's top-left corner and matches its actual width. The height is
                // always 124.
                if (projPane == null || projPane.Visibility == Visibility.Collapsed || projPane.Width < 100)
                {
                    p = mainWindow.LeftPanelStash.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
                    width = 220;
                }
                else
                {
                    var treeView = projPane.FindChild<Data_Viewer.Views.Trees.HierarchicalTreeView>();
                    p = treeView.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
                    width = treeView.ActualWidth;
                }


                OverlayWindowManager.AddOverlayContent(Application.Current.MainWindow, DistinctDatasetAreaButton, p.X, p.Y, width, 124);
            });
            OnDragStopCommand = new DelegateCommand<WindowPane>(Pane =>
            {
                // The overlay is removed on every drag stop, but only a drop while hovering it
                // converts the dataset.
                OverlayWindowManager.RemoveOverlayContent(Application.Current.MainWindow, DistinctDatasetAreaButton);

                if (DistinctDatasetAreaButton.IsDraggingOver)
                {
                    // The pane is destroyed only when the add succeeded, so cancelling the name
                    // prompt keeps it.
                    if (AddDistinctToProject())
                    {
                        Pane.DestroyWindow();
                        Application.Current.Dispatcher.Invoke((System.Action)delegate
                        {
                            Windows.MainWindowVM.Instance.ShowProjectPane();
                        });
                    }
                }
            });
            LocationChangedCommand = new DelegateCommand<WindowPane>((Pane) =>
            {
                // PointToScreen throws InvalidOperationException when the overlay is not attached
                // to a presentation source. In that case IsDraggingOver keeps its last value.
                try
                {
                    Point mousePos = NativeMethods.GetMousePosition();

                    Vector v = mousePos - DistinctDatasetAreaButton.PointToScreen(new Point(0, 0));

                    // The mouse counts as inside only when both offsets are strictly between 0 and
                    // the overlay's size. For example, on a 220 by 124 overlay, an offset of (50,
                    // 30) is inside, while (0, 30) or (220, 30) is outside.
                    DistinctDatasetAreaButton.IsDraggingOver = v.X > 0 && v.Y > 0 && v.X < DistinctDatasetAreaButton.ActualWidth && v.Y < DistinctDatasetAreaButton.ActualHeight;
                }
                catch (System.InvalidOperationException)
                {
                    //App crashes with a closing statement here when closing VariableExplorerPanel
                }
            });
        }

        /// <summary>
        /// Builds a distinct copy and proposes "Distinct " plus its name, made unique among all
        /// project datasets. The user is then prompted for a name. A null answer (cancel) returns
        /// false without adding anything. An empty answer falls back to the proposed name. The
        /// dataset is added through the data manager, and selecting its tab is queued.
        /// </summary>
        protected bool AddDistinctToProject()
        {
            Dataset ds = InnerDataContext.Dataset.ToDistinct();

            string name = DataModel.Extensions.Datasets.GetUniqueName(CoreVM.Instance.DataManager.Project.AllDatasets(), "Distinct " + ds.Name);
            string datasetName = MessageDialog.ShowPrompt("Saving dataset", null, "Enter a name for the dataset", name);

            if (datasetName == null) return false;
            if (datasetName == string.Empty) datasetName = name;

            ds.Name = datasetName;
            AddDatasetAction action = new AddDatasetAction(ds, CoreVM.Instance.DataManager.Project.Datasets);
            CoreVM.Instance.DataManager.Execute(action);

            // The add opens the new dataset's tab through a dispatcher post (OpenDatasetTab), so
            // the tab is looked up and selected in a post queued after that one.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                var tab = MainWindowVM.Instance.TabControlVM.TabItems.OfType<Tabs.DatasetTabItemVM>().FirstOrDefault(t => t.DataGridVM.Dataset == ds);
                MainWindowVM.Instance.SetSelectedTab(tab, "Opening added dataset...");
            }));

            // Loading is cleared right away, while the queued tab selection runs later on the
            // dispatcher.
            ds.IsLoading = false;
            return true;
        }

        /// <summary>
        /// Looks up the project dataset by the grid dataset's name and returns if it has no DSTNCT
        /// variable. Otherwise it toggles: the DSTNCT variable object is removed from the grid
        /// dataset's Variables if present, and added if not.
        /// </summary>
        private void ToggleDistinctColumn()
        {
            _dataset = InnerDataContext.Dataset;

            // The match is by name only, and the first project dataset with that name is used.
            Dataset ds = CoreVM.Instance.DataManager.Project.Datasets.Where(name => name.Name == _dataset.Name).First();
            if (!ds.AllVariables().Any(v => v.Name == "DSTNCT")) return;

            var variable = ds.AllVariables().Where(x => x.Name == "DSTNCT").First();
            if (_dataset.Variables.Contains(variable)) _dataset.Variables.Remove(variable);
            else _dataset.Variables.Add(variable);
        }
    }
}
