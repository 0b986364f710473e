/*
 * Less-than-or-equal for '<=' or 'le', type-checked at parse time by Validate and again at run
 * time by Apply, which throws an InterpreterException for non-double values.
 */
using System;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.RelationalOperators
{
	public class LessThanEquals : RelationalOperator
	{
		private string[] _identifiers = new string[]{ "<=", "le" };

		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			Type RightResultType = Right.GetResultType();

			// If either result type is null, no error is reported.
			if (LeftResultType == null || RightResultType == null)
				return;

			// Reports an error when either side is not a number, so mixed string and number
			// operands are caught here as well as in Apply.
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

			// NULL's negative infinity value sorts below every number, so NULL <= -100 is true,
			// and NULL <= NULL is also true because both values are equal.
			return l <= r; 
		}
	}
}
