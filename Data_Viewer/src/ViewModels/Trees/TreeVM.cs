using CommonWPF.Commands;
using CommonWPF.Extensions;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.DataFiles.Datasets;
using Data_Viewer.Extensions;
using Data_Viewer.ViewModels.Trees.EventArguments;
using Data_Viewer.ViewModels.Trees.Nodes;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// General view model for a tree
    /// </summary>
    public class TreeVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field
        /// </summary>
        private ObservableCollection<NodeVM> _selectedItems = new ObservableCollection<NodeVM>();

        /// <summary>
        /// Backing field
        /// </summary>
        private bool _itemsAreDraggable;

        /// <summary>
        /// Backing field
        /// </summary>
        private ContextMenuVM _contextMenu;

        /// <summary>
        /// Backing field
        /// </summary>
        private ICommand _nodeExecuteCommand;

        /// <summary>
        /// Backing field
        /// </summary>
        private ICommand _nodeSelectCommand;

        /// <summary>
        /// Backing field
        /// </summary>
        private ICommand _dropCommand;

        /// <summary>
        /// First child in the tree, will never be displayed
        /// </summary>
        public NodeVM FirstGeneration { get; set; }

        /// <summary>
        /// Collection of the selected items in the dataview
        /// </summary>
        public ObservableCollection<NodeVM> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Makes the items draggable
        /// </summary>
        public bool ItemsAreDraggable
        {
            get { return _itemsAreDraggable; }
            set
            {
                _itemsAreDraggable = value;
                OnPropertyChanged("ItemsAreDraggable");
            }
        }

        /// <summary>
        /// Sets the contextmenu for the tree
        /// </summary>
        public ContextMenuVM ContextMenu
        {
            get { return _contextMenu; }
            set
            {
                _contextMenu = value;
                OnPropertyChanged("ContextMenu");
            }
        }

        /// <summary>
        /// Command to call when a node needs to be executed
        /// Parameter must be a TabNodeVM
        /// </summary>
        public ICommand NodeExecuteCommand
        {
            get { return _nodeExecuteCommand; }
            set
            {
                _nodeExecuteCommand = value;
                OnPropertyChanged("NodeExecuteCommand");
            }
        }

        /// <summary>
        /// Command to call when a node needs to be selected
        /// Parameter must be a node
        /// </summary>
        public ICommand NodeSelectCommand
        {
            get { return _nodeSelectCommand; }
            set
            {
                _nodeSelectCommand = value;
                OnPropertyChanged("NodeSelectCommand");
            }
        }

        /// <summary>
        /// Command for when an item is dropped on the tree
        /// Parameter must be a DragEventArgs
        /// </summary>
        public ICommand DropCommand
        {
            get { return _dropCommand; }
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
        }

        /// <summary>
        /// Creates a new TreeVM object
        /// </summary>
        public TreeVM()
        {
            // The drop methods are virtual, so this default command already calls subclass
            // overrides. Subclasses may still assign their own command.
            DropCommand = new DelegateCommand<DragEventArgs>(CanDropItem, DropItem);
            // By default the drag data is passed on unchanged.
            DragDataProcessCommand = new DelegateCommand<DataObject>((DataObject d) => ProcessDragData(d));
        }

        /// <summary>
        /// Command that processes the drag data before a drag/drop operation
        /// </summary>
        public ICommand DragDataProcessCommand
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Allows the data to be processed before it is sent for drag/drop purposes
        /// </summary>
        /// <param name="Data">Data to be processed</param>
        protected virtual void ProcessDragData(DataObject Data)
        {

        }

        /// <summary>
        /// Defines whether an item can be dropped on the tree
        /// </summary>
        /// <param name="e">Drag arguments</param>
        /// <returns>True if item can be dropped</returns>
        protected virtual bool CanDropItem(DragEventArgs e)
        {
            // One node that cannot move rejects the whole drop.
            NodeDragEventArgs args = new NodeDragEventArgs(e, this);
            if (!args.IsValid)
            {
                return false;
            }

            foreach (NodeVM n in args.Nodes)
            {
                if (!CanMoveNode(n, args.Target))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Dropes the given item on the tree
        /// </summary>
        /// <param name="e">Drag arguments</param>
        protected virtual void DropItem(DragEventArgs e)
        {
            NodeDragEventArgs args = new NodeDragEventArgs(e, this);
            if (!args.IsValid)
            {
                return;
            }

            // Nodes are moved in the order NodeDragEventArgs left them in, which is the reverse of
            // the dragged order.
            foreach (NodeVM n in args.Nodes)
            {
                MoveNode(n, args.Target);
            }
        }

        /// <summary>
        /// Moves a node
        /// </summary>
        /// <param name="Source">Node to move</param>
        /// <param name="Destination">New parent node</param>
        public virtual void MoveNode(NodeVM Source, NodeVM Destination)
        {

        }

        /// <summary>
        /// Defines whether a node can be moved to a new parent
        /// </summary>
        /// <param name="Source">Node to move</param>
        /// <param name="Destination">New parent node</param>
        /// <returns>True if the node can be moved to the new parent, otherwise false</returns>
        protected virtual bool CanMoveNode(NodeVM Source, NodeVM Destination)
        {
            // The hidden top node is never movable.
            if (Source == FirstGeneration)
            {
                return false;
            }

            if (Source == Destination)
            {
                return false;
            }

            // A node cannot be dropped onto any of its descendants. A null destination throws here
            // and is refused.
            try
            {
                for (NodeVM ancestor = Destination.Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (Source == ancestor)
                    {
                        return false;
                    }
                }
            }
            catch (NullReferenceException) { return false; }

            if (!Source.CanBeMoved)
            {
                return false;
            }

            // If the destination will not take the node, the drop is read as landing beside it. In
            // that case the destination's parent must accept the node, or have no predicate, and
            // the destination itself must be movable.
            if (Destination.AcceptsChild == null || !Destination.AcceptsChild(Source))
            {
                //Check parent
                if (Destination.Parent == null || (Destination.Parent.AcceptsChild != null && !Destination.Parent.AcceptsChild(Source)))
                {
                    return false;
                }

                if (!Destination.CanBeMoved)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the node under the position of the drag event
        /// </summary>
        /// <param name="TreeView">Treeview control being dragged over</param>
        /// <param name="e">Drag arguments</param>
        /// <returns>Node the cursor is over</returns>
        public static TreeViewItem FindDropTarget(TreeView TreeView, DragEventArgs e)
        {
            // The hit test is done at the cursor, walking up the visual tree to the nearest
            // TreeViewItem. The result is null over empty space.
            var hitTestResults = VisualTreeHelper.HitTest(TreeView, e.GetPosition(TreeView));

            DependencyObject x = hitTestResults.VisualHit;
            while (x != null)
            {
                TreeViewItem tvi = x as TreeViewItem;
                if (tvi != null)
                {
                    return tvi;
                }

                x = VisualTreeHelper.GetParent(x);
            }

            return null;
        }

        /// <summary>
        /// Event handler for when a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event dispatcher for when a property has changed
        /// </summary>
        /// <param name="PropName">Property name of property that has changed</param>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
