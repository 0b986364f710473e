/*
 * Pane view model that hosts the derived-variables tree, with the default title "Derived Variables
 * Explorer". The shorter constructors forward to the four-argument one, supplying the title or a
 * null DockPanelFreeze.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Trees;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using DockableWindows;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace Data_Viewer.ViewModels.Panels
{
    public class DerivedExplorerPaneVM : PaneVM<DerivedVariablesTreeVM>
    {
        public DerivedExplorerPaneVM(DerivedVariablesTreeVM InnerDataContext) : this("Derived Variables Explorer", InnerDataContext)
        {
        }

        public DerivedExplorerPaneVM(DerivedVariablesTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Derived Variables Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public DerivedExplorerPaneVM(string Title, DerivedVariablesTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed; DockPanelFreeze may be null.
        /// </summary>
        public DerivedExplorerPaneVM(string Title, DerivedVariablesTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
    }
}
