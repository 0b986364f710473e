/*
 * Pane view model that hosts the conversation tree, with the default title "Comments Explorer".
 * The shorter constructors forward to the four-argument one, filling in the title or a null
 * DockPanelFreeze.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Trees;
using DockableWindows;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace Data_Viewer.ViewModels.Panels
{
    public class ConversationExplorerPanelVM : PaneVM<ConversationTreeVM>
    {
        public ConversationExplorerPanelVM(ConversationTreeVM InnerDataContext) : this("Comments Explorer", InnerDataContext)
        {
        }

        public ConversationExplorerPanelVM(ConversationTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze) : this("Comments Explorer", InnerDataContext, DockPanelFreeze)
        {
        }

        public ConversationExplorerPanelVM(string Title, ConversationTreeVM InnerDataContext) : this(Title, InnerDataContext, null)
        {
        }

        /// <summary>
        /// The pane starts Collapsed, so it is hidden until shown elsewhere; DockPanelFreeze may be
        /// null.
        /// </summary>
        public ConversationExplorerPanelVM(string Title, ConversationTreeVM InnerDataContext, WindowDockPanel DockPanelFreeze)
        {
            Visibility = Visibility.Collapsed;
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;
            this.DockPanelFreeze = DockPanelFreeze;
        }
    }
}
