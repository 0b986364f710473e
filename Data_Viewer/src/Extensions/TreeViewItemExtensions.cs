using Data_Viewer.ViewModels.Trees.Nodes;
using System;

namespace Data_Viewer.Extensions
{
    /// <summary>
    /// Walks a tree of nodes.
    /// </summary>
    public static class TreeViewItemExtensions
    {
        public enum TraverseAction { Continue, Exit }

        /// <summary>
        /// Visits the node, then its children depth first, until visit returns Exit.
        /// </summary>
        public static void Traverse(this NodeVM node, Func<NodeVM, TraverseAction> visit)
        {
            Walk(node, visit);
        }

        private static bool Walk(NodeVM node, Func<NodeVM, TraverseAction> visit)
        {
            if (visit(node) == TraverseAction.Exit) return true;

            foreach (NodeVM child in node.Children)
            {
                if (Walk(child, visit)) return true;
            }
            return false;
        }
    }
}
