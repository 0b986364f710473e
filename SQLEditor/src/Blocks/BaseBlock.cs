using CommonWPF.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// A piece of an expression in the block editor. Each block writes its own SQL; removing a
    /// block puts back the block it was chosen from, or an empty expression.
    /// </summary>
    public abstract class BaseBlock : UserControl
    {
        public static readonly RoutedEvent RemovedEvent = EventManager.RegisterRoutedEvent("Removed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(BaseBlock));
        public event RoutedEventHandler Removed
        {
            add { AddHandler(RemovedEvent, value); }
            remove { RemoveHandler(RemovedEvent, value); }
        }
        /// <summary>
        /// The delete button of the block binds its visibility to this.
        /// </summary>
        public static readonly DependencyProperty IsRemovableProperty = DependencyProperty.Register("IsRemovable", typeof(bool), typeof(BaseBlock), new PropertyMetadata(true));
        public bool IsRemovable
        {
            get { return (bool)GetValue(IsRemovableProperty); }
            set { SetValue(IsRemovableProperty, value); }
        }

        private bool _added;

        public string FriendlyName { get; set; }
        /// <summary>
        /// Second text an option is found by; none unless a block has one.
        /// </summary>
        public virtual string Label
        {
            get { return null; }
        }
        /// <summary>
        /// False while the block, or a block inside it, still waits for a choice.
        /// </summary>
        public virtual bool HasValue
        {
            get { return true; }
        }
        /// <summary>
        /// The block that this one replaced; it comes back when this one is removed.
        /// </summary>
        public BaseBlock Creator { get; set; }
        public EditorPanel Editor
        {
            get { return this.FindParent<EditorPanel>(); }
        }

        public BaseBlock()
        {
            Loaded += (s, e) =>
            {
                if (_added) return;
                _added = true;
                OnAdd();
            };
        }

        /// <summary>
        /// Runs once, when the block first enters an editor.
        /// </summary>
        protected abstract void OnAdd();

        public abstract string ToSQL();

        protected virtual void OnReplace()
        {
        }

        public virtual void CopyFrom(BaseBlock Block)
        {
            FriendlyName = Block.FriendlyName;
        }

        protected void OnRemove()
        {
            EditorPanel editor = Editor;
            RaiseEvent(new RoutedEventArgs(RemovedEvent, this));
            Panel panel = Parent as Panel;
            if (panel != null)
            {
                panel.Children[panel.Children.IndexOf(this)] = Creator ?? new ExpressionBlock();
            }
            if (editor != null)
            {
                editor.OnUpdated();
            }
        }

        /// <summary>
        /// Puts Block where this block stands. The layout is brought up to date before the editor
        /// is told, because some blocks read their SQL from generated item containers.
        /// </summary>
        public void ReplaceWith(BaseBlock Block)
        {
            EditorPanel editor = Editor;
            Panel panel = (Panel)Parent;
            panel.Children[panel.Children.IndexOf(this)] = Block;
            Block._added = true;
            Block.OnAdd();
            Block.OnReplace();
            if (editor != null)
            {
                editor.UpdateLayout();
                editor.OnUpdated();
            }
        }
    }
}
