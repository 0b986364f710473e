/*
 * Wraps at most one inner block in parentheses, keeping it as the first child of ItemsContainer.
 * The block has a value only when that inner block exists and has one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SQLEditor.Blocks
{
    public partial class BracketBlock : BaseBlock
    {
        public override bool HasValue
        {
            get
            {
                return InnerBlock != null && InnerBlock.HasValue;
            }
        }
        public BaseBlock InnerBlock
        {
            // This returns null when the container is empty or when its first child is not a
            // BaseBlock.
            get { return ItemsContainer.Children.Count > 0 ? ItemsContainer.Children[0] as BaseBlock : null; }
            set 
            { 
                // The setter always removes the first child, so ItemsContainer must already hold
                // at least one child. Assigning null leaves the slot empty.
                ItemsContainer.Children.RemoveAt(0);
                if (value != null)
                {
                    ItemsContainer.Children.Insert(0, value);
                }
            }
        }
        public BracketBlock()
        {
            InitializeComponent();
            FriendlyName = "Bracket";
        }
        protected override void OnAdd()
        {
        }

        public override string ToSQL()
        {
            // With no inner block this yields "()".
            return "(" + (InnerBlock != null ? InnerBlock.ToSQL() : "") + ")";
        }

        private void BlockDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnRemove();
        }
    }
}
