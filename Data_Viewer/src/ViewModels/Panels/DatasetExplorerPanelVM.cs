/*
 * Pane view model that hosts the dataset tree, with the default title "Variable Explorer". The
 * shorter constructors forward to the four-argument one, supplying the title or a null
 * DockPanelFreeze.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Trees;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using DockableWindows;
using DataModel.Data.DataManagement.Actions;
using CommonWPF.Commands;
using DataModel.Extensions;

namespace Data_Viewer.ViewModels.Panels
{
    public class DatasetExplorerPanelVM : PaneVM<DatasetTreeVM>
    {
        public DatasetExplorerPanelVM(DatasetTreeVM InnerDataContext) : this("Variable Explorer", InnerDataContext)
        {
        }

        public DatasetExplorerPanelVM(DatasetTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Variable Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public DatasetExplorerPanelVM(string Title, DatasetTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed and is hidden until shown elsewhere; DockPanelFreeze may be
        /// null.
        /// </summary>
        public DatasetExplorerPanelVM(string Title, DatasetTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
    }
}
