using CommonWPF.Extensions;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using SQLProcessing.Parsing;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataModel.Extensions;
using Common.SQL;

namespace Data_Viewer.ViewModels.Trees.EventArguments
{
    /// <summary>
    /// Data for when a node event is triggered
    /// </summary>
    public class NodeDragEventArgs : EventArgs
    {
        /// <summary>
        /// Tree
        /// </summary>
        public TreeView Tree;

        /// <summary>
        /// The tree this was dragged from
        /// </summary>
        public TreeView SourceTree;

        /// <summary>
        /// Array of nodes involved in the action
        /// </summary>
        public NodeVM[] Nodes;

        /// <summary>
        /// The target node
        /// </summary>
        public NodeVM Target;

        /// <summary>
        /// Drag event args
        /// </summary>
        public DragEventArgs DragEventArgs;

        /// <summary>
        /// True if the drag arguments are valid
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// Creates a new NodeDragEventArgs object
        /// </summary>
        /// <param name="e">Event arguments</param>
        /// <param name="TreeVM">TreeVM</param>
        public NodeDragEventArgs(DragEventArgs e, TreeVM TreeVM)
        {
            DragEventArgs = e;

            // Only drags carrying a NodeVM array under "Nodes" count as node drags. Anything else,
            // such as file drops, leaves IsValid false.
            NodeVM[] nodes = e.Data.GetData("Nodes") as NodeVM[];
            if (nodes == null)
            {
                return;
            }
            Nodes = nodes;

            // Nodes refers to this same array, so it is reversed too.
            Array.Reverse(nodes);

            DependencyObject s = e.Source as DependencyObject;
            if (s is TreeView)
            {
                Tree = (TreeView)s;
            }
            else
            {
                Tree = s.FindParent<TreeView>();
            }

            // A drop onto a tree bound to a different view model is not valid.
            if (Tree == null || Tree.DataContext != TreeVM)
            {
                return;
            }

            // The "Source" entry must hold a TreeView, or this cast throws.
            SourceTree = (TreeView)e.Data.GetData("Source");

            TreeViewItem tvi = TreeVM.FindDropTarget(Tree, e);
            if (tvi == null)
            {
                // Empty space maps to the hidden top node.
                Target = TreeVM.FirstGeneration;
            }
            else
            {
                Target = (NodeVM)tvi.DataContext;
            }

            // IsValid is set only after every check above has passed.
            IsValid = true;
        }

    }
}
