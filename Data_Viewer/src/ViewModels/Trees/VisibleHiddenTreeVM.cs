/*
 * Base tree with two fixed top-level roots, Visible and Hidden, held under a collapsed
 * first-generation node. Moves that drag either root are refused, and a drop on the
 * first-generation node is redirected to the Hidden root. Preview filtering shows or collapses
 * only the direct children of the two roots, while the full filter is left to subclasses.
 */
using Data_Viewer.ViewModels.Trees.Nodes;
using System.Linq;
using System.Windows;

namespace Data_Viewer.ViewModels.Trees
{
    public abstract class VisibleHiddenTreeVM : FilterableTreeVM
    {
        //Properties
        public NodeVM VisibleRootNode { get; protected set; }
        public NodeVM HiddenRootNode { get; protected set; }

        //Constructors
        public VisibleHiddenTreeVM()
        {
            VisibleRootNode = new VisibleNodeVM("Visible");
            HiddenRootNode = new HiddenNodeVM("Hidden");
            FirstGeneration = new NodeVM();
            // Collapsing the holder node leaves the two roots as the top-level entries the user
            // sees.
            FirstGeneration.Visibility = Visibility.Collapsed;
            FirstGeneration.Children.Add(VisibleRootNode);
            FirstGeneration.Children.Add(HiddenRootNode);

            // The holder node accepts only the two roots as children, so nothing else can be
            // dropped at the top level.
            FirstGeneration.AcceptsChild = (NodeVM n) => n == HiddenRootNode || n == VisibleRootNode;
        }

        //Methods
        protected override bool CanMoveNode(NodeVM Source, NodeVM Destination)
        {
            // A drop onto the hidden holder node is treated as a drop into Hidden, before the base
            // checks run.
            if (Destination == FirstGeneration)
            {
                Destination = HiddenRootNode;
            }

            if (Source == HiddenRootNode || Source == VisibleRootNode)
            {
                return false;
            }

            return base.CanMoveNode(Source, Destination);
        }
        protected override void PreviewFilter(string Filter)
        {
            // Only the first level under each root is considered; deeper nodes keep their current
            // visibility.
            System.Collections.Generic.IEnumerable<NodeVM> SubNodes = VisibleRootNode.Children.Concat(HiddenRootNode.Children);

            foreach (NodeVM Node in SubNodes)
            {
                if (NodePassesFilter(Node, Filter))
                {
                    Node.Visibility = Visibility.Visible;
                }
                else
                {
                    Node.Visibility = Visibility.Collapsed;
                }
            }
        }    
        protected abstract override void ApplyFilter(string Filter);        
    }
}
