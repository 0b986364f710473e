/*
 * Builds a container holding two operand expressions around a fixed relational operator selector,
 * giving SQL of the form "left op right".
 */
using CommonWPF.Views;
using CommonWPF;

namespace SQLEditor.Blocks
{
    public class ConditionalOperationBlock : BlockContainer
    {
        public ConditionalOperationBlock()
        {
            FriendlyName = "Conditional";
            Container.Children.Add(new ExpressionBlock());
            Container.Children.Add(new RelationalOperatorBlock { IsRemovable=false });
            Container.Children.Add(new ExpressionBlock());
        }
    }
}
