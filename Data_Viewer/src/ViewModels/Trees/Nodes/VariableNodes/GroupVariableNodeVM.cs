/*
 * Tree node for a group variable that shows the group's inner variables as child nodes. Bind
 * extends the base binding by attaching to InnerVariables and appending a node for each variable,
 * built by DatasetTreeVM.NodeFromVariable. Unbind detaches and removes those nodes. Collection
 * change events are replayed onto Children by index, so the child order must match InnerVariables.
 * Both overrides cast Variable to GroupVariable, so Variable must be one.
 */
using System.Collections.Specialized;
using System.Linq;
using DataModel.Data.DataFiles.Variables;
using Data_Viewer.ViewModels.Trees;

namespace Data_Viewer.ViewModels.Trees.Nodes.VariableNodes
{
    public class GroupVariableNodeVM : VariableNodeVM
    {

        public GroupVariableNodeVM() : base()
        {

        }

        /// <summary>
        /// The base constructor sets Variable, which already runs the Bind override and builds the
        /// children.
        /// </summary>
        public GroupVariableNodeVM(GroupVariable Variable) : base(Variable)
        {
            Icon = DynamicImages.GetImage(this.Variable);
        }

        protected override void Bind()
        {
            // The base binding runs first, giving the node its name, icon and property handler
            // before the children are added.
            base.Bind();

            var Group = (GroupVariable)Variable;
            Group.InnerVariables.CollectionChanged += InnerVariables_CollectionChanged;

            foreach (var V in Group.InnerVariables)
            {
                Insert(Children.Count, V);
            }
        }

        protected override void Unbind()
        {
            base.Unbind();

            var Group = (GroupVariable)Variable;
            Group.InnerVariables.CollectionChanged -= InnerVariables_CollectionChanged;

            // The variables are copied out first because Remove changes Children. The casts assume
            // every child is a VariableNodeVM.
            var Arr = Children.Select(n => ((VariableNodeVM)n).Variable).ToArray();
            foreach (var V in Arr)
            {
                Remove(V);
            }
        }

        private void Insert(int Index, Variable Variable)
        {
            // The factory picks the node type for each inner variable, so nested groups get their
            // own GroupVariableNodeVM.
            var Node = DatasetTreeVM.NodeFromVariable(Variable);
            Children.Insert(Index, Node);
        }
        private void Remove(Variable Variable)
        {
            // First throws when no child holds the variable, so every removed variable must have a
            // node.
            var Node = (VariableNodeVM)Children.First(n => ((VariableNodeVM)n).Variable == Variable);
            Children.Remove(Node);
        }

        private void InnerVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (Variable V in e.NewItems)
                    {
                        Insert(e.NewStartingIndex, V);
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (Variable V in e.OldItems)
                    {
                        Remove(V);
                    }
                        
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    // Each replaced slot gets a new node at the same index. For example,
                    // OldStartingIndex 2 with one item replaces Children[2].
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        Children[e.OldStartingIndex + i] = DatasetTreeVM.NodeFromVariable((Variable)e.NewItems[i]);
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Move:
                {
                    Children.Move(e.OldStartingIndex, e.NewStartingIndex);

                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    // Rebuilds from the current InnerVariables after removing the nodes that
                    // matched the old contents.
                    Unbind();
                    Bind();

                    break;
                }
            }
        }
    }
}
