/*
 * Greater-than operator, accepted as '>' or 'gt', defined only for double operands. Validate
 * reports non-double types at parse time, and Apply checks again on the evaluated values before
 * comparing.
 */
using SQLProcessing.Exceptions;
using SQLProcessing.Expressions;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.RelationalOperators
{
    public class GreaterThan : RelationalOperator
    {
        public override string[] Identifiers { get { return _identifiers; } }
        private string[] _identifiers = new string[] { ">", "gt" };

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			//  make sure left and right are both doubles
			var LeftType = Left.GetResultType();
			var RightType = Right.GetResultType();

			// Types not known at parse time are left to the runtime check in Apply.
			if (LeftType == null || RightType == null) { return; }
			if (LeftType != typeof(double) || RightType != typeof(double))
			{
				Parser.Errors.Add(
					new ParserError(
						SQLProcessing.Expressions.Operations.Operation.GetTypeErrorMessage(LeftType, this, RightType),
			            Tokens
					)
				);
			}
		}

		public override object Apply(Interpreting.Interpreter Interpreter, Expression Left, Expression Right)
		{
			// Values are checked here too, since Validate lets unknown types through; a failure
			// throws rather than adding a parser error.
			if (!(Left.Value is double) || !(Right.Value is double))
			{
				throw new InterpreterException(
					SQLProcessing.Expressions.Operations.Operation.GetTypeErrorMessage(Left.Value.GetType(), this, Right.Value.GetType())
				);
			}

			double X = (double)Left.Value;
			double Y = (double)Right.Value;

			// For example, 3.0 and 2.5 give true, and equal values give false.
			return X > Y;
		}
	}
}
