/*
 * Pane view model that hosts the project tree, with the default title "Project Explorer".
 * DistinctDatasetGridPanelVM finds this pane by type in the left dock panel to decide where to
 * place its drop overlay. The shorter constructors forward to the four-argument one, supplying the
 * title or a null DockPanelFreeze.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.SQL;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using DockableWindows;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Security;
using System.Windows;
using System.Windows.Forms;
using CommonWPF;
using System.Windows.Threading;
using CommonWPF.Commands;

namespace Data_Viewer.ViewModels.Panels
{
    public class ProjectExplorerPanelVM : PaneVM<ProjectTreeVM>
    {
        #region Public Methods
        public ProjectExplorerPanelVM(ProjectTreeVM InnerDataContext) : this("Project Explorer", InnerDataContext)
        {
        }

        public ProjectExplorerPanelVM(ProjectTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Project Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public ProjectExplorerPanelVM(string Title, ProjectTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed, and DockPanelFreeze may be null. While collapsed, the
        /// distinct grid's overlay falls back to the left panel stash.
        /// </summary>
        public ProjectExplorerPanelVM(string Title, ProjectTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
        #endregion
    }
}
