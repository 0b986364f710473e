using Data_Viewer.ViewModels.Tabs;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    /// <summary>
    /// Node linked to a tab. TabItem stays null until the caller assigns it.
    /// </summary>
    public class TabNodeVM : NodeVM
    {
        /// <summary>
        /// Gets or sets the tab item belonging to this node
        /// </summary>
        public TabItemVM TabItem { get; set; }

        public TabNodeVM()
        {
        }
    }
}
