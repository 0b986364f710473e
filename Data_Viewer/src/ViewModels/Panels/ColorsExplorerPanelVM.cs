/*
 * Pane view model that hosts the colours tree. Its default title is "Colors Explorer", and it
 * starts collapsed. The shorter constructors forward to the four-argument one, supplying the
 * default title or a null DockPanelFreeze.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Trees;
using DockableWindows;
using CommonWPF;
using CommonWPF.Views;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using Microsoft.WindowsAPICodePack.Dialogs;
using RDotNet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Data_Viewer.ViewModels.Tabs;
using CommonWPF.Commands;
using Data_Viewer.ViewModels.Core;

namespace Data_Viewer.ViewModels.Panels
{
    public class ColorsExplorerPanelVM : PaneVM<ColorsTreeVM>
    {
        public ColorsExplorerPanelVM(ColorsTreeVM InnerDataContext) : this("Colors Explorer", InnerDataContext)
        {
        }

        public ColorsExplorerPanelVM(ColorsTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Colors Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public ColorsExplorerPanelVM(string Title, ColorsTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed and stays hidden until something sets Visibility to Visible.
        /// DockPanelFreeze may be null here.
        /// </summary>
        public ColorsExplorerPanelVM(string Title, ColorsTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
    }
}
