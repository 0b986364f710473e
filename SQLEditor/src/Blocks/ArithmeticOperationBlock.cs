/*
 * Builds a container pre-filled with an operand expression, a fixed arithmetic operator selector
 * and a second operand, so its SQL reads "left op right".
 */
using CommonWPF.Views;
using CommonWPF;

namespace SQLEditor.Blocks
{
    public class ArithmeticOperationBlock : BlockContainer
    {
        public ArithmeticOperationBlock()
        {
            FriendlyName = "Arithmetic"; // base.FriendlyName will show "Operation";
            Container.Children.Add(new ExpressionBlock());
            Container.Children.Add(new ArithmeticOperatorBlock{ IsRemovable=false });
            Container.Children.Add(new ExpressionBlock());
        }
    }
}
