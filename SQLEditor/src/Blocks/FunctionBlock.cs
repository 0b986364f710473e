using System.Linq;
using System.Windows.Controls;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// A call of one function overload: its name, then one expression block per parameter.
    /// Example: Round with two parameters gives "Round(x, 2)".
    /// </summary>
    public class FunctionBlock : BlockContainer
    {
        public FunctionInfo Function { get; private set; }
        /// <summary>
        /// The overload's description, so an option can be searched by what it does.
        /// </summary>
        public override string Label
        {
            get { return Function.Overload.Description; }
        }

        public FunctionBlock(FunctionInfo Function)
        {
            this.Function = Function;
            string identifier = Function.Function.Identifier;
            FriendlyName = identifier + "(" + string.Join(", ", Function.Overload.Parameters.Select(p => p == null ? "Any" : p.Name)) + ")";
            Container.Children.Add(new TextBlock { Text = identifier + "(" });
            for (int i = 0; i < Function.Overload.Parameters.Length; i++)
            {
                if (i > 0)
                {
                    Container.Children.Add(new TextBlock { Text = "," });
                }
                Container.Children.Add(new ExpressionBlock());
            }
            Container.Children.Add(new TextBlock { Text = ")" });
        }

        public override string ToSQL()
        {
            return Function.Function.Identifier + "(" + string.Join(", ", Container.Children.OfType<BaseBlock>().Select(b => b.ToSQL())) + ")";
        }
    }
}
