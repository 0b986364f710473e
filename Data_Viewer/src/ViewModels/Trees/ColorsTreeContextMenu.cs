/*
 * Supplies the colours tree's context menu with one "Go to cell" item, enabled only when exactly
 * one selected node has a parent, which hands a ColorNodeVM on to the tree's ExecuteNode and does
 * nothing for any other node type.
 */
using CommonWPF.ViewModels.ContextMenus;
using CommonWPF.Commands;
using CommonWPF;

namespace Data_Viewer.ViewModels.Trees
{
    public class ColorsTreeContextMenu : ContextMenuVM
    {
        #region Properties
        /// <summary>
        /// Must be assigned before the command is queried or run, because both delegates read it
        /// each time.
        /// </summary>
        public ColorsTreeVM Tree { get; set; }
        #endregion

        #region Constructors
        public ColorsTreeContextMenu()
        {
            this.Items.Add(new MenuItemVM("Go to cell",
                  new DelegateCommand<object>
                  (
                  Parameter => Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null,
                  (Parameter) =>
                  {
                      if (Tree.SelectedItems[0] is Nodes.ColorNodeVM node)
                      {
                          Tree.ExecuteNode(node);
                      }
                      else
                          return;

                  }),
              ImageProvider.GetAbsoluteUrl("Resources/General/unflag.png", "Data_Viewer")));
        }
        #endregion

    }
}
