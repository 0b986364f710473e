/*
 * Pane view model that hosts the data-view tree, with the default title "Data Views Explorer". Its
 * constructors chain down to the four-argument form.
 */
using Data_Viewer.ViewModels.Trees;
using DockableWindows;

namespace Data_Viewer.ViewModels.Panels
{
    public class DataViewExplorerPaneVM : PaneVM<DataViewTreeVM>
    {
        public DataViewExplorerPaneVM(DataViewTreeVM InnerDataContext) : this("Data Views Explorer", InnerDataContext)
        {
        }

        public DataViewExplorerPaneVM(DataViewTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Data Views Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public DataViewExplorerPaneVM(string Title, DataViewTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed; a null DockPanelFreeze is accepted.
        /// </summary>
        public DataViewExplorerPaneVM(string Title, DataViewTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = System.Windows.Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
    }
}
