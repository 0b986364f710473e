using Data_Viewer.ViewModels.Trees.Nodes;
using System;

namespace Data_Viewer.Extensions
{
    /// <summary>
    /// Moves between tree nodes through their Parent and the parent's Children.
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// The next node of the parent's children; null for the last node or a node without parent.
        /// </summary>
        public static NodeVM NextSibling(this NodeVM node)
        {
            if (node.Parent == null) return null;

            int index = node.Parent.Children.IndexOf(node);
            return index >= 0 && index < node.Parent.Children.Count - 1 ? node.Parent.Children[index + 1] : null;
        }

        /// <summary>
        /// The previous node of the parent's children; null for the first node or a node without parent.
        /// </summary>
        public static NodeVM PreviousSibling(this NodeVM node)
        {
            if (node.Parent == null) return null;

            int index = node.Parent.Children.IndexOf(node);
            return index > 0 ? node.Parent.Children[index - 1] : null;
        }

        /// <summary>
        /// Visits the parent, its parent and so on, until visit returns true or no parent is left.
        /// </summary>
        public static void FirstParent(this NodeVM node, Func<NodeVM, bool> visit)
        {
            for (NodeVM parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (visit(parent)) return;
            }
        }
    }
}
