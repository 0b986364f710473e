/*
 * Supplies the conversation tree's context menu with "Open comment" and "Delete comment" items
 * that share one enablement rule: exactly one selected node, and it must have a parent. Each
 * action runs only when that node is a CommentNodeVM, passing it to the tree's ExecuteNode or
 * DeleteComment; other node types do nothing.
 */
using CommonWPF.ViewModels.ContextMenus;
using CommonWPF.Commands;
using CommonWPF;

namespace Data_Viewer.ViewModels.Trees
{
    public class ConversationTreeContextMenu : ContextMenuVM
    {
        #region Properties
        /// <summary>
        /// Assigned after construction; both items' delegates read it when their commands are
        /// queried or run, so it must be set by then.
        /// </summary>
        public ConversationTreeVM Tree { get; set; }
        #endregion

        #region Constructors
        public ConversationTreeContextMenu()
        {
            this.Items.Add(new MenuItemVM("Open comment",
                  new DelegateCommand<object>
                  (
                  Parameter => Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null,
                  (Parameter) =>
                  {
                      if (Tree.SelectedItems[0] is Nodes.CommentNodeVM)
                      {
                          Nodes.CommentNodeVM node = (Nodes.CommentNodeVM)Tree.SelectedItems[0];
                          Tree.ExecuteNode(node);
                      }
                      else
                          return;

                  }),
              ImageProvider.GetAbsoluteUrl("Resources/General/comment.png", "Data_Viewer")));
            // Shares the enablement rule above, so a selected child that is not a comment leaves
            // this item enabled but without effect.
            this.Items.Add(new MenuItemVM("Delete comment",
                  new DelegateCommand<object>
                  (
                  Parameter => Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null,
                  (Parameter) =>
                  {
                      if (Tree.SelectedItems[0] is Nodes.CommentNodeVM)
                      {
                          Nodes.CommentNodeVM node = (Nodes.CommentNodeVM)Tree.SelectedItems[0];
                          Tree.DeleteComment(node);
                      }
                      else
                          return;
                  }),
              ImageProvider.GetAbsoluteUrl("Resources/General/DeleteIcon.png", "Data_Viewer")));
        }
        #endregion

    }
}
