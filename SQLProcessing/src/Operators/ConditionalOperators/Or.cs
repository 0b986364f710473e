/*
 * Logical OR for the 'or' token; both operand values are cast to bool, so any other value throws,
 * and operand types are checked by ConditionalOperator.
 */
using SQLProcessing.Interpreting;
using SQLProcessing.Expressions;

namespace SQLProcessing.Operators.ConditionalOperators
{
	public class Or : ConditionalOperator
	{
		private string[] _identifiers = new string[]{ "or" };

		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			return (bool)Left.Value || (bool)Right.Value;
		}
	}
}
