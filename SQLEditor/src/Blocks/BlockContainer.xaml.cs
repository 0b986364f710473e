/*
 * Groups child blocks in a panel and treats them as one expression. It has a value only when every
 * child block has one, and its SQL is the children's SQL joined with single spaces.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    public partial class BlockContainer : BaseBlock
    {
        public override bool HasValue
        {
            get
            {
                // An empty container counts as having a value, because All returns true for no
                // items.
                return Container.Children.OfType<BaseBlock>().All(b => b.HasValue);
            }
        }
        public BlockContainer()
        {
            InitializeComponent();
            Foreground = new SolidColorBrush(Colors.BlueViolet);
            FriendlyName = "Operation";
        }
        protected override void OnAdd()
        {
        }

        public override string ToSQL()
        {
            // Children whose SQL is "a", "+" and "b" give "a + b"; children that are not blocks
            // are skipped.
            return string.Join(" ", Container.Children.OfType<BaseBlock>().Select(b => b.ToSQL()));
        }

        private void BlockDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnRemove();
        }
    }
}
