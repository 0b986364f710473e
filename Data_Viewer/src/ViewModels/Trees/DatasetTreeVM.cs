/*
 * Keeps a tree of a dataset's variables, split into a visible root and a hidden root, in step with
 * the dataset's Variables and HiddenVariables collections, and turns tree gestures into undoable
 * data actions. Bind builds a node per variable and subscribes to both collections and to the
 * dataset's property changes; the change handlers then mirror each insert, removal, move or
 * replace onto the matching root's children, and Unbind reverses all of it. Grouping, ungrouping,
 * reordering, moving between sections or groups, and dropping derived SQL variables all build an
 * action, run it through CoreVM.Instance.DataManager.Execute and record it in Dataset.Actions. The
 * tree never edits the collections itself; it sees the result of an action through the collection
 * change events. Selecting or executing a node acts on the data grid of the currently selected
 * tab.
 */
using Common.SQL;
using CommonWPF.Commands;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees.EventArguments;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using Data_Viewer.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Data_Viewer.ViewModels.Trees
{
    public class DatasetTreeVM : VisibleHiddenTreeVM
    {
        #region Fields

        /// <summary>
        /// Only the setter of the Dataset property writes this field, and it unbinds the old value
        /// before replacing it.
        /// </summary>
        private Dataset _dataset;
        /// <summary>
        /// The Variables collection that VisibleVariablesChanged is attached to. It is cached so
        /// Unbind can detach from the same instance even after the dataset has replaced its
        /// Variables property.
        /// </summary>
        private ObservableCollection<Variable> _variables;
        /// <summary>
        /// The HiddenVariables collection that HiddenVariablesChanged is attached to, cached for
        /// the same reason as the visible one.
        /// </summary>
        private ObservableCollection<Variable> _hiddenVariables;

        #endregion // Fields

        #region Properties

        public Dataset Dataset
        {
            get
            {
                return _dataset;
            }
            set
            {
                // Unbind from current dataset
                if (_dataset != null)
                {
                    // Unbind runs while _dataset still holds the old dataset, so it detaches the
                    // handlers from that dataset and not from the new one.
                    Unbind();
                }

                _dataset = value;

                // Bind to new dataset
                if (_dataset != null)
                {
                    Bind();
                    // The tree's filter text is loaded from the dataset. In the constructor this
                    // happens before FilterVM_PropertyChanged is attached, so the first load does
                    // not write the value back.
                    FilterVM.Text = _dataset.VariableViewFilter;
                }
                else
                {
                    FilterVM.Text = string.Empty;
                }

                // Expand root nodes
                if (VisibleRootNode.Children.Count > 0)
                {
                    // The root is expanded only when binding put at least one variable under it.
                    VisibleRootNode.IsExpanded = true;
                }
            }
        }

        #endregion // Properties

        #region Constructors

        public DatasetTreeVM(Dataset Dataset)
        {
            // The visible root accepts variable nodes only. The hidden root is refused explicitly,
            // so one root cannot become a child of the other.
            VisibleRootNode.AcceptsChild = (n) => n != HiddenRootNode && n is VariableNodeVM;
            HiddenRootNode.AcceptsChild = (n) => n != VisibleRootNode && n is VariableNodeVM;

            // The dataset is bound before the filter handler is subscribed on the last constructor
            // line.
            this.Dataset = Dataset;
            ItemsAreDraggable = true;
            ContextMenu = new DatasetTreeContextMenu() { Tree = this };

            NodeExecuteCommand = new DelegateCommand<VariableNodeVM>(ExecuteNode);
            NodeSelectCommand = new DelegateCommand<VariableNodeVM>(OnNodeSelect);

            FilterVM.PropertyChanged += FilterVM_PropertyChanged;
        }

        #endregion // Constructors

        #region Commands

        protected void GroupNodes(object Parameter)
        {
            // The container is taken from the first selected node only. The group is built there
            // from every selected variable.
            ObservableCollection<Variable> container = GetContainer(SelectedItems[0]);
            GroupAction action = new GroupAction(Dataset, container, SelectedItems.Cast<VariableNodeVM>().Select(n => n.Variable).ToArray());
            CoreVM.Instance.DataManager.Execute(action);
            Dataset.Actions.Add(action);
        }

        protected void UngroupNodes(object Parameter)
        {
            // Each selected node must be a GroupVariableNodeVM, or the cast in the foreach throws.
            // All groups are taken to share the first node's container.
            ObservableCollection<Variable> container = GetContainer(SelectedItems[0]);
            List<UngroupAction> actions = new List<UngroupAction>();
            foreach (GroupVariableNodeVM nodeVM in SelectedItems)
            {
                GroupVariable variable = (GroupVariable)nodeVM.Variable;
                UngroupAction action = new UngroupAction(Dataset, container, variable);
                actions.Add(action);
                // Each UngroupAction is recorded on its own in Dataset.Actions, but all of them
                // run together as one MultiDataAction below.
                Dataset.Actions.Add(action);
            }

            CoreVM.Instance.DataManager.Execute(new MultiDataAction(new object(), actions.ToArray()) { Description = "Ungroup variable(s)" });
        }

        /// <summary>
        /// Runs when a node is executed and opens the distinct-values view for that one variable.
        /// The selected tab must be a DatasetTabItemVM, or the cast throws.
        /// </summary>
        private void ExecuteNode(VariableNodeVM Node)
        {
            // Open distinct table
            DataGridVM dataGrid = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;
            dataGrid.OpenDistinct(new[] { Node.Variable });
        }

        /// <summary>
        /// Runs when a node is selected and moves the grid's focus to that variable, if the grid
        /// can show it.
        /// </summary>
        private void OnNodeSelect(VariableNodeVM Node)
        {
            // Check variable still exists
            DataGridVM dataGrid = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;
            // Only the top-level Variables list is searched. A hidden variable or one inside a
            // group gives -1, and the focus stays where it was.
            int index = dataGrid.Dataset.Variables.IndexOf(Node.Variable);
            if (index == -1)
            {
                return;
            }

            // Focus variable on grid
            dataGrid.FocusedVariable = Node.Variable;
        }

        #endregion // Commands

        #region Methods

        #region Drag drop

        /// <summary>
        /// Decides whether the dragged data may be dropped here. An invalid node drag is accepted
        /// only when it comes from a DerivedVariablesTreeVM and carries nothing but SQL variables.
        /// A valid one is accepted only when every dragged node passes CanMoveNode for the target.
        /// </summary>
        protected override bool CanDropItem(DragEventArgs e)
        {
            // Check base
            NodeDragEventArgs args = new NodeDragEventArgs(e, this);
            if (!args.IsValid)
            {
                if (args.Tree != null && args.Tree.DataContext is DerivedVariablesTreeVM)
                {
                    if (!args.Nodes.All(n => n is VariableNodeVM node && node.Variable is SQLVariable))
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }

            foreach (NodeVM node in args.Nodes)
            {
                if (!CanMoveNode(node, args.Target))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles the drop in one of three ways. Derived SQL variables are added as new variables.
        /// An error from reading them is shown to the user. In all other cases each dragged node is
        /// moved with MoveNode.
        /// </summary>
        protected override void DropItem(DragEventArgs e)
        {
            // Check base has a valid selection
            NodeDragEventArgs nodeArgs = new NodeDragEventArgs(e, this);
            if (!nodeArgs.IsValid)
            {
                return;
            }

            // This wrapper tells a drop of new SQL variables apart from a rearrangement of this
            // dataset's own variables.
            SQLVariableDragEventArgs sqlArgs = new SQLVariableDragEventArgs(nodeArgs, Dataset);
            if (sqlArgs.IsValid)
            {
                // Insert new variables
                if ((nodeArgs.Target == VisibleRootNode || nodeArgs.Target == HiddenRootNode) && nodeArgs.Target.Children.Count > 0)
                {
                    // A drop on a root is retargeted to that root's first child, so the new
                    // variables go in at the top of the section. An empty root is handled
                    // below.
                    nodeArgs.Target = nodeArgs.Target.Children[0];
                }

                ObservableCollection<Variable> container;
                int destIndex;
                if (nodeArgs.Target == VisibleRootNode || nodeArgs.Target == HiddenRootNode)
                {
                    // An empty root takes the new variables at the top of its own collection.
                    container = nodeArgs.Target == VisibleRootNode ? Dataset.Variables : Dataset.HiddenVariables;
                    destIndex = 0;
                }
                else
                {
                    container = GetContainer(nodeArgs.Target);
                    // When the target is a variable, the new variables go in at that variable's
                    // position in its own container. For a group child this is the group's
                    // InnerVariables.
                    destIndex = container.IndexOf(((VariableNodeVM)nodeArgs.Target).Variable);
                }
                List<AddVariableAction> actions = new List<AddVariableAction>();
                foreach (SQLVariable variable in sqlArgs.SQLVariables)
                {
                    // Every AddVariableAction gets the same destIndex. Their final order depends
                    // on how AddVariableAction inserts at that index.
                    actions.Add(new AddVariableAction(Dataset, variable, container, destIndex));
                }

                // The adds are wrapped in one MultiDataAction so they run and are recorded as a
                // single action.
                MultiDataAction action = new MultiDataAction(new object(), actions.ToArray()) { Description = "Add derived variable(s)" };

                CoreVM.Instance.DataManager.Execute(action);
                Dataset.Actions.Add(action);
            }
            else if (sqlArgs.Error != null)
            {
                // Error
                CommonWPF.Views.Messages.MessageDialog.Show("Error", null, sqlArgs.Error, new[] { "Ok" });
            }
            else
            {
                // Perform moves
                foreach (NodeVM node in nodeArgs.Nodes)
                {
                    MoveNode(node, nodeArgs.Target);
                }
            }
        }

        /// <summary>
        /// Moves one dragged node onto a destination node in one of three ways. If the destination
        /// shares the node's parent, the variable is reordered in its container. If the destination
        /// is the node's own parent, the variable goes to the end of that container. Otherwise the
        /// variable moves into another container, either at the end or above the destination.
        /// </summary>
        public override void MoveNode(NodeVM Source, NodeVM Destination)
        {
            // Convert dropped on first generation nodes to hidden root node
            if (Destination == FirstGeneration)
            {
                Destination = HiddenRootNode;
            }

            // Nodes that cannot be moved are ignored, and so are parentless nodes such as the
            // roots, since GetContainer has no parent to resolve.
            if (!Source.CanBeMoved || Source.Parent == null)
            {
                return;
            }

            VariableNodeVM sourceNode = (VariableNodeVM)Source;

            // A group destination is excluded here, so a drop on a sibling group moves the
            // variable into that group rather than beside it.
            if (Source.Parent == Destination.Parent && (!(Destination is GroupVariableNodeVM)))
            {
                // Both share the same parent
                ObservableCollection<Variable> sourceContainer = GetContainer(Source);
                int sourceIndex = sourceContainer.IndexOf(sourceNode.Variable);
                VariableNodeVM destinationNode = (VariableNodeVM)Destination;
                // Both indices come from one container. For example, in [A, B, C], dropping C on A
                // gives sourceIndex 2 and destinationIndex 0.
                int destinationIndex = sourceContainer.IndexOf(destinationNode.Variable);

                VariableMoveAction action = new VariableMoveAction(Dataset, sourceContainer, sourceIndex, destinationIndex);
                CoreVM.Instance.DataManager.Execute(action);
                Dataset.Actions.Add(action);
            }
            else
            {
                if (Destination == Source.Parent)
                {
                    // Moving to end
                    ObservableCollection<Variable> sourceContainer = GetContainer(Source);
                    int sourceIndex = sourceContainer.IndexOf(sourceNode.Variable);
                    // Dropping a node on its own parent sends it to the last index. For example,
                    // in [A, B, C], dropping A on its parent moves it from 0 to 2.
                    VariableMoveAction action = new VariableMoveAction(Dataset, sourceContainer, sourceIndex, sourceContainer.Count - 1);
                    CoreVM.Instance.DataManager.Execute(action);
                    Dataset.Actions.Add(action);
                }
                else
                {
                    // Move to a completely different parent
                    Variable sourceVariable = ((VariableNodeVM)Source).Variable;
                    ObservableCollection<Variable> actualSourceContainer = GetContainer(Source);
                    // A null container means the source's parent is neither a root nor a group.
                    // The move is abandoned.
                    if (actualSourceContainer == null)
                    {
                        return;
                    }

                    if (Destination == VisibleRootNode || Destination == HiddenRootNode || Destination is GroupVariableNodeVM || Destination == FirstGeneration)
                    {
                        // Check can accept
                        if (Destination.AcceptsChild == null || Destination.AcceptsChild(Source))
                        {
                            // Move to root node
                            ObservableCollection<Variable> destinationContainer;
                            if (Destination == VisibleRootNode)
                            {
                                destinationContainer = Dataset.Variables;
                            }
                            else if (Destination == HiddenRootNode)
                            {
                                destinationContainer = Dataset.HiddenVariables;
                            }
                            else
                            {
                                destinationContainer = ((GroupVariable)((GroupVariableNodeVM)Destination).Variable).InnerVariables;
                            }

                            // Add to end
                            VariableMoveAction action = new VariableMoveAction(Dataset, sourceVariable, actualSourceContainer, destinationContainer, -1);
                            CoreVM.Instance.DataManager.Execute(action);
                            Dataset.Actions.Add(action);
                        }
                        else
                        {
                            // Cancel drag
                            return;
                        }
                    }
                    else
                    {
                        // Check can accept
                        if (Destination.Parent.AcceptsChild == null || Destination.Parent.AcceptsChild(Source))
                        {
                            // Move to position above destination
                            ObservableCollection<Variable> destinationContainer = GetContainer(Destination);
                            // The variable is placed at the destination's current index in the
                            // destination container, which puts it above the destination variable.
                            int destinationIndex = destinationContainer.IndexOf(((VariableNodeVM)Destination).Variable);
                            VariableMoveAction action = new VariableMoveAction(Dataset, sourceVariable, actualSourceContainer, destinationContainer, destinationIndex);
                            CoreVM.Instance.DataManager.Execute(action);
                            Dataset.Actions.Add(action);
                        }
                        else
                        {
                            // Cancel drag
                            return;
                        }
                    }
                }
            }
        }

        #endregion // Drag drop

        #region IDropTarget

        protected override void ApplyFilter(string Filter)
        {

        }

        /// <summary>
        /// Maps a node to the collection that holds its variable, using the node's parent. The
        /// visible root maps to Dataset.Variables, the hidden root to Dataset.HiddenVariables, and
        /// a group node to its InnerVariables. Any other parent gives null, and callers that index
        /// into the result must handle that.
        /// </summary>
        public ObservableCollection<Variable> GetContainer(NodeVM Node)
        {
            ObservableCollection<Variable> container = null;
            if (!(Node.Parent is GroupVariableNodeVM))
            {
                if (Node.Parent == VisibleRootNode)
                {
                    container = Dataset.Variables;
                }
                else if (Node.Parent == HiddenRootNode)
                {
                    container = Dataset.HiddenVariables;
                }
            }
            else
            {
                GroupVariable parentVariable = (GroupVariable)((GroupVariableNodeVM)Node.Parent).Variable;
                container = parentVariable.InnerVariables;
            }

            return container;
        }

        /// <summary>
        /// Picks the node type for a variable. A group is recognised by its Type before the SAS
        /// check, so a group gets a group node whatever its class.
        /// </summary>
        public static VariableNodeVM NodeFromVariable(Variable Variable)
        {
            switch (Variable.Type)
            {
                case VariableType.Group:
                    {
                        return new GroupVariableNodeVM((GroupVariable)Variable);
                    }
            }

            if (Variable is SASVariable)
            {
                return new SASVariableNodeVM((SASVariable)Variable);
            }

            return new VariableNodeVM(Variable);
        }

        /// <summary>
        /// Fills the drag payload. When the selected tab shows this same dataset, its grid is added
        /// under "SourceGrid" so a drop target can tell that the drag came from this dataset's
        /// grid.
        /// </summary>
        protected override void ProcessDragData(DataObject Data)
        {
            // Check if dragging dataset grid
            base.ProcessDragData(Data);

            DatasetTabItemVM selected = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
            // The null-conditional covers a selected tab that is not a dataset tab. In that case
            // nothing extra is added.
            if (selected?.DataGridVM.Dataset == Dataset)
            {
                Data.SetData("SourceGrid", selected.DataGridVM.View.Grid);
            }
        }

        #endregion // IDropTarget

        #region Binding

        /// <summary>
        /// Keeps the dataset's VariableViewFilter equal to the tree's filter text whenever that
        /// text changes and a dataset is bound.
        /// </summary>
        private void FilterVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Text") && Dataset != null)
            {
                Dataset.VariableViewFilter = FilterVM.Text;
            }
        }

        /// <summary>
        /// Builds the visible and hidden nodes from the dataset and attaches to both collections
        /// and to the dataset. Unbind must run before a second call, or the handlers are attached
        /// twice and nodes are duplicated.
        /// </summary>
        protected virtual void Bind()
        {
            // Setup visible variables
            if (Dataset.Variables != null)
            {
                foreach (Variable variable in Dataset.Variables)
                {
                    // Variables whose name contains "DSTNCT" get no node here. The change handlers
                    // below add nodes without this check.
                    if (!variable.Name.Contains("DSTNCT")) Add(variable, true);
                }

                _variables = Dataset.Variables;
                _variables.CollectionChanged += VisibleVariablesChanged;
            }

            // Setup hidden variables
            if (Dataset.HiddenVariables != null)
            {
                foreach (Variable variable in Dataset.HiddenVariables)
                {
                    if (!variable.Name.Contains("DSTNCT")) Add(variable, false);
                }

                _hiddenVariables = Dataset.HiddenVariables;
                _hiddenVariables.CollectionChanged += HiddenVariablesChanged;
            }

            Dataset.PropertyChanged += Dataset_PropertyChanged;
        }

        /// <summary>
        /// When the dataset replaces a whole collection, the tree is rebuilt. This detaches from
        /// the old collection and attaches to the new one.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Variables") || e.PropertyName.Equals("HiddenVariables"))
            {
                Unbind();
                Bind();
            }
        }

        /// <summary>
        /// Reverses Bind. It detaches the handlers from the cached collections and the dataset,
        /// then clears both roots.
        /// </summary>
        protected virtual void Unbind()
        {
            if (_variables != null)
            {
                _variables.CollectionChanged -= VisibleVariablesChanged;
                // The hidden handler is also detached here, so this step is taken only when a
                // visible collection was bound.
                _hiddenVariables.CollectionChanged -= HiddenVariablesChanged;

                // Remove tree nodes
                foreach (Variable variable in VisibleRootNode.Children.Select(n => ((VariableNodeVM)n).Variable).ToArray())
                {
                    Remove(variable, true);
                }

                _variables = null;
            }

            if (_hiddenVariables != null)
            {
                foreach (Variable variable in HiddenRootNode.Children.Select(n => ((VariableNodeVM)n).Variable).ToArray())
                {
                    Remove(variable, false);
                }

                _hiddenVariables = null;
            }

            // This must run while Dataset is still the dataset that Bind attached to, which the
            // property setter ensures.
            Dataset.PropertyChanged -= Dataset_PropertyChanged;
        }

        /// <summary>
        /// Creates a node for the variable and inserts it under the visible or hidden root. An
        /// Index of -1 appends. For example, with 4 children the node goes in at index 4.
        /// </summary>
        private void Add(Variable Variable, bool Visible, int Index = -1)
        {
            // Add item and sub-items
            VariableNodeVM node = NodeFromVariable(Variable);

            if (Visible)
            {
                if (Index == -1)
                {
                    Index = VisibleRootNode.Children.Count;
                }

                VisibleRootNode.Children.Insert(Index, node);
            }
            else
            {
                if (Index == -1)
                {
                    Index = HiddenRootNode.Children.Count;
                }

                HiddenRootNode.Children.Insert(Index, node);
            }
        }

        /// <summary>
        /// Removes the node that wraps the variable. First throws if no such node is under that
        /// root.
        /// </summary>
        private void Remove(Variable Variable, bool Visible)
        {
            if(Visible)
            {
                VariableNodeVM node = (VariableNodeVM)VisibleRootNode.Children.First(n => ((VariableNodeVM)n).Variable == Variable);
                VisibleRootNode.Children.Remove(node);
            }
            else
            {
                VariableNodeVM node = (VariableNodeVM)HiddenRootNode.Children.First(n => ((VariableNodeVM)n).Variable == Variable);
                HiddenRootNode.Children.Remove(node);
            }
        }

        /// <summary>
        /// Mirrors changes in Dataset.Variables onto the visible root's children, position for
        /// position. The indices in the event are used unchanged as child indices.
        /// </summary>
        private void VisibleVariablesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Item(s) inserted
                case NotifyCollectionChangedAction.Add:
                    {
                        // The items are inserted in reverse order at the same starting index, so
                        // they keep their order. For example, adding [X, Y] at 3 inserts Y at 3
                        // and then X at 3, which gives X, Y.
                        for (int i = e.NewItems.Count - 1; i >= 0; i--)
                        {
                            Variable newVariable = (Variable)e.NewItems[i];
                            Add(newVariable, true, e.NewStartingIndex);
                        }

                        break;
                    }

                // Item(s) removed
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Remove variable
                        foreach (Variable oldVariable in e.OldItems)
                        {
                            Remove(oldVariable, true);
                        }

                        break;
                    }

                // Item(s) moved
                case NotifyCollectionChangedAction.Move:
                    {
                        // Only a single-position move is mirrored. It assumes the children line up
                        // index for index with the collection.
                        VisibleRootNode.Children.Move(e.OldStartingIndex, e.NewStartingIndex);
                        break;
                    }

                // Item(s) changed
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Only the first replaced item is handled. The existing node is kept and
                        // pointed at the new variable, which avoids removing and re-adding the
                        // node.
                        Variable variable = (Variable)e.OldItems[0];
                        VariableNodeVM node = (VariableNodeVM)VisibleRootNode.Children.First(n => ((VariableNodeVM)n).Variable == variable);
                        node.Variable = (Variable)e.NewItems[0];
                        break;
                    }

                // Tree refreshed
                case NotifyCollectionChangedAction.Reset:
                    {
                        // A rebuild makes a new set of nodes, so the expanded state of the visible
                        // root is saved and restored around it.
                        bool expanded = VisibleRootNode.IsExpanded;
                        Unbind();
                        Bind();
                        VisibleRootNode.IsExpanded = expanded;
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors changes in Dataset.HiddenVariables onto the hidden root's children in the same
        /// way as VisibleVariablesChanged.
        /// </summary>
        private void HiddenVariablesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Item(s) inserted
                case NotifyCollectionChangedAction.Add:
                    {
                        for (int i = e.NewItems.Count - 1; i >= 0; i--)
                        {
                            Variable newVariable = (Variable)e.NewItems[i];
                            Add(newVariable, false, e.NewStartingIndex);
                        }
                        break;
                    }

                // Item(s) removed
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Remove variable
                        foreach (Variable oldVariable in e.OldItems)
                        {
                            Remove(oldVariable, false);
                        }

                        break;
                    }

                // Item(s) moved
                case NotifyCollectionChangedAction.Move:
                    {
                        HiddenRootNode.Children.Move(e.OldStartingIndex, e.NewStartingIndex);
                        break;
                    }

                // Item(s) changed
                case NotifyCollectionChangedAction.Replace:
                    {
                        Variable variable = (Variable)e.OldItems[0];
                        VariableNodeVM node = (VariableNodeVM)HiddenRootNode.Children.First(n => ((VariableNodeVM)n).Variable == variable);
                        node.Variable = (Variable)e.NewItems[0];
                        break;
                    }

                // Tree refreshed
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Unlike the visible handler, this rebuild does not restore the root's
                        // expanded state.
                        Unbind();
                        Bind();

                        break;
                    }
            }
        }

        #endregion // Binding

        #endregion // Methods
    }
}
