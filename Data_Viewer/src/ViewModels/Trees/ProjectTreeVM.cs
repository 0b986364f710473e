/*
 * Shows a project's datasets under two root nodes, one for Project.Datasets and one for
 * Project.HiddenDatasets, and keeps the nodes in step with those collections. Setting Project
 * unbinds the previous project, then Bind adds a node for each dataset and subscribes to
 * collection and property changes. Datasets_CollectionChanged mirrors adds, removes, moves and
 * replacements into the matching root's children, and a Reset or a replaced collection property
 * rebuilds everything. Dropped files are imported, while dropped dataset nodes become
 * DatasetMoveActions run through the data manager, whose collection changes then reach the tree
 * through the same handlers.
 */
using CommonWPF.Commands;
using CommonWPF.Extensions;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using Data_Viewer.Extensions;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.DatafileNodes;
using Data_Viewer.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// ViewModel for project trees
    /// </summary>
    public class ProjectTreeVM : VisibleHiddenTreeVM
    {
        /// <summary>
        /// Backing field
        /// </summary>
        Project _project;

        /// <summary>
        /// Backing field
        /// </summary>
        ObservableCollection<Dataset> _datasets;

        /// <summary>
        /// Backing field
        /// </summary>
        ObservableCollection<Dataset> _hiddenDatasets;

        /// <summary>
        /// Creates a new ProjectTreeVM object
        /// </summary>
        public ProjectTreeVM() : base()
        {
            // Executing a node opens its dataset's tab, first moving it out of the hidden list if
            // needed.
            NodeExecuteCommand = new DelegateCommand<TabNodeVM>(ExecuteNode);
            // The drop command is bound to the overrides below, so file drops are handled before
            // node moves.
            DropCommand = new DelegateCommand<DragEventArgs>(CanDropItem, DropItem);
            ItemsAreDraggable = true;

            // Each root accepts only dataset nodes and never its sibling root, so one root can't
            // be dragged under the other.
            VisibleRootNode.AcceptsChild = (n) => n != HiddenRootNode && n is DatasetNodeVM;
            HiddenRootNode.AcceptsChild = (n) => n != VisibleRootNode && n is DatasetNodeVM;

            VisibleRootNode.IsExpanded = true;

            ContextMenu = new ProjectTreeContextMenu() { Tree = this };
        }

        /// <summary>
        /// Creates a new ProjectTreeVM object
        /// </summary>
        /// <param name="Project">Project</param>
        public ProjectTreeVM(Project Project) : this()
        {
            this.Project = Project;
        }

        /// <summary>
        /// Gets or sets the project
        /// </summary>
        public Project Project
        {
            get { return _project; }
            set
            {
                // Unbind must run while the old project is still set, so it detaches from that
                // project's events and clears its nodes.
                if (_project != null)
                {
                    Unbind();
                }

                _project = value;

                if (_project != null)
                {
                    Bind();
                }

                // The visible branch is expanded only when the new project actually has visible
                // datasets.
                if (VisibleRootNode.Children.Count > 0)
                {
                    VisibleRootNode.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Executes a node, which will open a new tab with the underlying object
        /// </summary>
        /// <param name="Node">Node</param>
        private void ExecuteNode(TabNodeVM Node)
        {
            // The cast assumes every executable node in this tree is a dataset node.
            DatasetNodeVM dn = (DatasetNodeVM)Node;
            if (dn.Parent == HiddenRootNode)
            {
                // Removing and adding fire collection events, and the Add handler appends a new
                // node at the end of VisibleRootNode. The recursive call therefore picks that last
                // visible child, whose parent is now the visible root, so the second pass opens
                // the tab. For example, with two visible datasets, the unhidden one becomes child
                // 2.
                Project.HiddenDatasets.Remove(dn.Dataset);
                Project.Datasets.Add(dn.Dataset);

                ExecuteNode((TabNodeVM)VisibleRootNode.Children[VisibleRootNode.Children.Count - 1]);
                return;
            }

            string message = string.Format("Opening dataset '{0}'", dn.Dataset.Name);
            MainWindowVM.Instance.SetSelectedTab(dn.TabItem, message);
        }

        /// <summary>
        /// Returns whether an item can be dropped on the tree
        /// </summary>
        /// <param name="e">Arguments</param>
        /// <returns>True if the item can be dropped</returns>
        protected override bool CanDropItem(DragEventArgs e)
        {
            // Files dragged in from outside are accepted wherever they land on the tree.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                return true;
            }

            return base.CanDropItem(e);
        }

        /// <summary>
        /// Actions to perform when an item is dropped
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void DropItem(DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                DependencyObject s = e.Source as DependencyObject;

                TreeView tv;
                if (s is TreeView)
                {
                    tv = (TreeView)s;
                }
                else
                {
                    tv = s.FindParent<TreeView>();
                }

                // Marking the event handled keeps the base class from also treating the drop as a
                // node move.
                CoreVM.Instance.ImportFiles(files);
                e.Handled = true;
            }

            if (!e.Handled)
            {
                base.DropItem(e);
            }
        }

        /// <summary>
        /// Moves a node in a tree
        /// </summary>
        /// <param name="Source">Node to move</param>
        /// <param name="Destination">New parent node</param>
        public override void MoveNode(NodeVM Source, NodeVM Destination)
        {
            // NodeDragEventArgs sets the target to FirstGeneration when nothing is under the
            // cursor, so dropping on empty space hides the dataset.
            if (Destination == FirstGeneration)
            {
                Destination = HiddenRootNode;
            }

            if (!Source.CanBeMoved || Source.Parent == null)
            {
                return;
            }

            // The source collection follows the node's current parent. The destination counts as
            // hidden when the drop lands on the hidden root or on a dataset inside it, and as
            // visible otherwise.
            ObservableCollection<Dataset> sourceColl = (Source.Parent == VisibleRootNode || Source == VisibleRootNode) ? Project.Datasets : Project.HiddenDatasets;
            ObservableCollection<Dataset> destColl = (Destination.Parent == HiddenRootNode || Destination == HiddenRootNode) ? Project.HiddenDatasets : Project.Datasets;

            DatasetMoveAction dma;
            if (sourceColl == destColl)
            {
                // Within one collection this is a reorder. Dropping onto a dataset takes that
                // dataset's index, and dropping onto a root moves the item to the end. For
                // example, with [A, B, C], dragging A onto C gives indices 0 to 2, and dragging A
                // onto the root also gives 0 to 2.
                int sourceInd = sourceColl.IndexOf(((DatasetNodeVM)Source).Dataset);

                int destInd;
                if (Destination is DatasetNodeVM)
                {
                    destInd = sourceColl.IndexOf(((DatasetNodeVM)Destination).Dataset);
                }
                else
                {
                    destInd = sourceColl.Count - 1;
                }

                dma = new DatasetMoveAction(((DatasetNodeVM)Source).Dataset, sourceColl, sourceInd, destInd);
            }
            else
            {
                // Across collections the action is built without indices.
                dma = new DatasetMoveAction(((DatasetNodeVM)Source).Dataset, sourceColl, destColl);
            }

            // The action is executed first and then recorded in the moved dataset's action list.
            CoreVM.Instance.DataManager.Execute(dma);
            ((DatasetNodeVM)Source).Dataset.Actions.Add(dma);
        }

        /// <summary>
        /// Gets the dataset node corresponding to the given dataset
        /// </summary>
        /// <param name="Dataset">The dataset</param>
        /// <returns>The dataset node, or null if none was found</returns>
        public DatasetNodeVM GetDatasetNode(Dataset Dataset)
        {
            DatasetNodeVM res = null;

            // The walk starts at FirstGeneration so it covers both roots. It stops at the first
            // match, and res stays null when no node holds the dataset.
            FirstGeneration.Traverse((node) =>
            {
                if (node is DatasetNodeVM dNode && dNode.Dataset == Dataset)
                {
                    res = dNode;
                    return TreeViewItemExtensions.TraverseAction.Exit;
                }

                return TreeViewItemExtensions.TraverseAction.Continue;
            });

            return res;
        }

        /// <summary>
        /// Updates reference to dataset tab items
        /// </summary>
        public void UpdateTabReferences()
        {
            // Only visible dataset nodes are refreshed here; hidden nodes keep whatever reference
            // they had.
            if (MainWindowVM.Instance.TabControlVM != null)
            {
                DatasetNodeVM[] dnodes = VisibleRootNode.Children.Cast<DatasetNodeVM>().ToArray();
                foreach (DatasetNodeVM dn in dnodes)
                {
                    UpdateTabReference(dn);
                }
            }
        }

        /// <summary>
        /// Updates the reference to the dataset tab item for the given dataset node
        /// </summary>
        /// <param name="Node">Node</param>
        private void UpdateTabReference(DatasetNodeVM Node)
        {
            if (MainWindowVM.Instance.TabControlVM == null)
            {
                return;
            }

            // The node takes the first dataset tab whose grid shows this dataset, or null when
            // none is open, which clears any stale reference.
            DatasetTabItemVM tabVm = MainWindowVM.Instance.TabControlVM.TabItems.OfType<DatasetTabItemVM>().FirstOrDefault(dt => dt.DataGridVM.Dataset == Node.Dataset);
            Node.TabItem = tabVm;
        }

        /// <summary>
        /// Binds specifical objects (e.g. bind view properties etc.)
        /// </summary>
        protected virtual void Bind()
        {
            // Watching Project lets a wholly replaced Datasets or HiddenDatasets collection
            // trigger a rebind.
            Project.PropertyChanged += ProjectPropertyChanged;

            if (Project.Datasets != null)
            {
                // Nodes are appended in collection order, so each node's index matches its
                // dataset's index, which the Move handler depends on.
                foreach (Dataset d in Project.Datasets)
                {
                    Add(d, true);
                }

                // The collection instance is stored so Unbind can detach from the same object
                // after Project has switched to a new one.
                _datasets = Project.Datasets;
                _datasets.CollectionChanged += Datasets_CollectionChanged;
            }

            if (Project.HiddenDatasets != null)
            {
                foreach (Dataset d in Project.HiddenDatasets)
                {
                    Add(d, false);
                }

                _hiddenDatasets = Project.HiddenDatasets;
                _hiddenDatasets.CollectionChanged += Datasets_CollectionChanged;
            }
        }

        /// <summary>
        /// Event handler for propertychanged event for the project
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void ProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Datasets") || e.PropertyName.Equals("HiddenDatasets"))
            {
                Unbind();
                Bind();
            }
        }

        /// <summary>
        /// Unbinds specifical objects
        /// </summary>
        protected virtual void Unbind()
        {
            // Nodes are removed by reading the tree's own children rather than the collection,
            // since the collection may already have been changed or replaced.
            Project.PropertyChanged -= ProjectPropertyChanged;

            if (_datasets != null)
            {
                _datasets.CollectionChanged -= Datasets_CollectionChanged;

                // The datasets are copied to an array first because Remove changes Children during
                // the loop.
                Dataset[] ds = VisibleRootNode.Children.OfType<DatasetNodeVM>().Select(dn => dn.Dataset).ToArray();
                foreach (Dataset d in ds)
                {
                    Remove(d, true);
                }
            }

            if (_hiddenDatasets != null)
            {
                _hiddenDatasets.CollectionChanged -= Datasets_CollectionChanged;

                Dataset[] ds = HiddenRootNode.Children.OfType<DatasetNodeVM>().Select(dn => dn.Dataset).ToArray();
                foreach (Dataset d in ds)
                {
                    Remove(d, false);
                }
            }
        }

        /// <summary>
        /// Adds a node
        /// </summary>
        /// <param name="Dataset">Dataset to add</param>
        /// <param name="Visible">True if it is a visible dataset, otherwise false</param>
        /// <param name="Index">Position to insert at, -1 to append</param>
        protected void Add(Dataset Dataset, bool Visible, int Index = -1)
        {
            NodeVM root = Visible ? VisibleRootNode : HiddenRootNode;

            // An index of -1 appends; with three children the node is inserted at index 3.
            if (Index == -1)
            {
                Index = root.Children.Count;
            }

            DatasetNodeVM dn = new DatasetNodeVM(Dataset);
            root.Children.Insert(Index, dn);
            UpdateTabReference(dn);
        }

        /// <summary>
        /// Removes a node
        /// </summary>
        /// <param name="Dataset">Dataset to remove</param>
        /// <param name="Visible">True if it is a visible dataset, otherwise false</param>
        protected void Remove(Dataset Dataset, bool Visible)
        {
            NodeVM root = Visible ? VisibleRootNode : HiddenRootNode;
            // First needs a node for the dataset to exist under that root; with none it throws.
            DatasetNodeVM dsNode = (DatasetNodeVM)root.Children.First(n => ((DatasetNodeVM)n).Dataset == Dataset);
            root.Children.Remove(dsNode);
        }

        /// <summary>
        /// Event handler for an object being added or deleted from an object
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event agrs</param>
        protected virtual void Datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any sender other than the hidden collection is treated as the visible one.
            bool isVisible = sender == Project.HiddenDatasets ? false : true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Inserting in reverse at one starting index keeps the items in order. For
                    // example, adding X and Y at index 2 inserts Y at 2 and then X at 2, giving X,
                    // Y.
                    for (int i = e.NewItems.Count - 1; i >= 0; i--)
                    {
                        Dataset ds = (Dataset)e.NewItems[i];
                        Add(ds, isVisible, e.NewStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (Dataset ds in e.OldItems)
                    {
                        Remove(ds, isVisible);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    NodeVM root = isVisible ? VisibleRootNode : HiddenRootNode;
                    // The node indices equal the collection indices, so the event's positions
                    // apply directly to the children.
                    root.Children.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    Dataset ds2 = (Dataset)e.OldItems[0];
                    NodeVM root2 = isVisible ? VisibleRootNode : HiddenRootNode;
                    DatasetNodeVM dsNode = (DatasetNodeVM)root2.Children.First(n => ((DatasetNodeVM)n).Dataset == ds2);

                    // A replacement keeps the existing node and only swaps the dataset it shows.
                    dsNode.Dataset = (Dataset)e.NewItems[0];
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset gives no item details, so the whole tree is rebuilt from the
                    // project.
                    Unbind();
                    Bind();
                    break;
            }
        }

        // Filtering

        protected override void ApplyFilter(string Filter)
        {
        }
    }
}
