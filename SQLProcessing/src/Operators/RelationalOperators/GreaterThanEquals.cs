/*
 * Greater-than-or-equal for '>=' or 'ge': Validate reports non-numeric operand types at parse
 * time, and Apply throws an InterpreterException for non-double values at run time.
 */
using System;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.RelationalOperators
{
	public class GreaterThanEquals : RelationalOperator
	{
		private string[] _identifiers = new string[] {">=", "ge"};

		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			Type RightResultType = Right.GetResultType();

			// A null result type on either side skips the check entirely.
			if (LeftResultType == null || RightResultType == null)
				return;

			// Reports an error when either side is not a number, so a string compared with a
			// number is caught here as well as in Apply.
			if (LeftResultType != typeof(double) || RightResultType != typeof(double))
			{
				Parser.Errors.Add(new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens));
			}
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			if (!(Left.Value is double) || !(Right.Value is double))
				throw new Exceptions.InterpreterException(Operation.GetTypeErrorMessage(Left.Value.GetType(), this, Right.Value.GetType()));

			double l = (double)Left.Value;
			double r = (double)Right.Value;

			// NULL's value is negative infinity, so at run time NULL >= 5 is false and 5 >= NULL
			// is true.
			return l >= r;
		}
	}
}
