using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Utilities.Collections;
using System.Windows.Media;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    /// <summary>
    /// The base class for every node that will appear in the dataset or variable tables.
    /// </summary>
    public class NodeVM : INotifyPropertyChanged
    {
        private BulkObservableCollection<NodeVM> _children;
        private string _name, _postText;
        private ImageSource _icon, _postIcon;
        private Visibility _visibility;
        private NodeVM _parent;
        private bool _isSelected, _isExpanded, _isFocused, _isEditing;
        private string _editingValue;

        /// <summary>
        /// Gets or sets the child Nodes
        /// </summary>
        public BulkObservableCollection<NodeVM> Children
        {
            get { return _children; }
            // Replacing the list moves the change handler to the new list, so parent links and the
            // count text track only the current list. Nodes in the old list keep their Parent.
            protected set
            {
                if (_children != null)
                {
                    _children.CollectionChanged -= Children_CollectionChanged;
                }

                _children = value;

                if (_children != null)
                {
                    _children.CollectionChanged += Children_CollectionChanged;
                }

                OnPropertyChanged("Children");
            }
        }

        /// <summary>
        /// Gets or sets the name before the post text
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the text after the name
        /// </summary>
        public virtual string PostText
        {
            get { return _postText; }
            set
            {
                _postText = value;
                OnPropertyChanged("PostText");
            }
        }

        /// <summary>
        /// Gets or sets the icon to the left of the name
        /// </summary>
        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Gets or sets the icon to the right of the name
        /// </summary>
        public ImageSource PostIcon
        {
            get { return _postIcon; }
            set
            {
                _postIcon = value;
                OnPropertyChanged("PostIcon");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the node
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Gets or sets the parent node
        /// </summary>
        public NodeVM Parent
        {
            get { return _parent; }
            private set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Gets or sets if the node is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the node is expanded (child nodes are being displayed)
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // The event is raised only on a real change.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expanding a node expands every ancestor up to the root, so an expanded node is
                // always reachable. This sits outside the change check, so setting true again
                // still opens the ancestors. Collapsing never touches ancestors.
                if (_isExpanded && Parent != null) Parent.IsExpanded = true;
            }
        }

        /// <summary>
        /// Gets or sets if the node is focused
        /// </summary>
        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                _isFocused = value;
                OnPropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// Gets or sets if the node is being edited
        /// </summary>
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                // The finish path needs at least one EditFinished handler, and the constructor
                // always adds one. Leaving edit mode runs EditPreFinish first, then EditFinished.
                // Both run before _isEditing changes, so handlers still see the node as editing.
                if (_isEditing && !value && EditFinished != null)
                {
                    if (EditPreFinish != null)
                    {
                        EditPreFinish(this);
                    }
                    if (EditFinished != null)
                    {
                        EditFinished();
                    }
                }
                else if (!_isEditing && value)
                {
                    if (EditStarting != null)
                    {
                        EditStarting();
                    }
                }

                _isEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// Gets or sets the text to be edited (the variable name or dataset name).
        /// This is for the case that what is edited is not the same as what is in the Name (when a new variable is created).
        /// </summary>
        public string EditingValue
        {
            get { return _editingValue; }
            set
            {
                _editingValue = value;
                OnPropertyChanged("EditingValue");
            }
        }

        /// <summary>
        /// Gets or sets if this item can be renamed
        /// </summary>
        public bool CanBeRenamed { get; set; }

        /// <summary>
        /// Gets or sets if this item can be moved
        /// </summary>
        public bool CanBeMoved { get; set; }


        /// <summary>
        /// Gets or sets a callback to see if the node accepts this node as a child for drag drop
        /// </summary>
        public Func<NodeVM, bool> AcceptsChild { get; set; }

        /// <summary>
        /// Triggered when editing is finished.
        /// </summary>
        public event Action EditFinished;
        /// <summary>
        /// Triggered when editing is starting.
        /// </summary>
        public event Action EditStarting;
        /// <summary>
        /// Triggered just before editing is finished.
        /// </summary>
        public event Action<object> EditPreFinish;

        public NodeVM() : this(null) { }

        public NodeVM(string Name)
        {
            // The list is assigned through the setter so the change handler is attached from the
            // start.
            Children = new BulkObservableCollection<NodeVM>();
            // The node subscribes its own virtual handlers, so derived overrides of OnEditFinished
            // and OnEditStarting run through these events.
            EditFinished  += OnEditFinished;
            EditStarting  += OnEditStarting;
            
            CanBeRenamed = true;
            CanBeMoved = true;

            this.Name = Name;
        }

        public NodeVM(string Name, ImageSource Icon) : this(Name)
        {
            this.Icon = Icon;
        }

        /// <summary>
        /// Creates the post text for this NodeVM. Should be overriden in children.
        /// </summary>
        /// <returns>The post text for this NodeVM.</returns>
        protected virtual string GetPostText()
        {
            // For example, 3 children give "(3)" and none give an empty string.
            return Children.Count > 0 ? String.Format("({0})", Children.Count) : "";
        }

        /// <summary>
        /// Called when editing is finished. The base class will rename the node.
        /// Override to save somewhere else or rename to something else.
        /// </summary>
        protected virtual void OnEditFinished()
        {
            Name = EditingValue;
        }

        /// <summary>
        /// Called when the editing is starting.
        /// </summary>
        protected virtual void OnEditStarting()
        {
            EditingValue = Name;
        }

        /// <summary>
        /// Walks up the Parent links. A node is not its own descendant, and a null Target or a root
        /// node gives false.
        /// </summary>
        public bool IsDescendantOf(NodeVM Target)
        {
            if (Target == null
                || Parent == null)
            {
                return false;
            }

            if (Parent == Target)
            {
                return true;
            }

            return Parent.IsDescendantOf(Target);
        }

        public bool IsDescendantOfAny(IEnumerable<NodeVM> Target)
        {
            // True when any target is an ancestor. An empty sequence gives false.
            return Target.Any(n => this.IsDescendantOf(n));
        }

        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The count text is refreshed only on Add, Remove and Reset, because Move and Replace
            // leave the count unchanged.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move
                && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                PostText = GetPostText();
            }

            switch (e.Action)
            {
                // Parent has a private setter, so these cases are the only place it changes. A
                // node should sit in one Children list at a time, because removal from any list
                // clears its Parent.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    foreach (NodeVM N in e.NewItems)
                    {
                        N.Parent = this;
                    }

                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                {
                    foreach (NodeVM N in e.OldItems)
                    {
                        N.Parent = null;
                    }

                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                // A Reset may carry no item lists. In that case no Parent links change here.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                {
                    if (e.NewItems != null)
                    {
                        foreach (NodeVM N in e.NewItems)
                        {
                            N.Parent = this;
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (NodeVM N in e.OldItems)
                        {
                            N.Parent = null;
                        }
                    }

                    break;
                }

            }

            // A node that loses its last child collapses. For folders this also switches to the
            // closed icon.
            if (Children.Count == 0 && IsExpanded)
            {
                IsExpanded = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
