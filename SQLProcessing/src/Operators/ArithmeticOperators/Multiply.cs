/*
 * Multiplication for the '*' token; ArithmeticOperator checks the operand types at parse time, and
 * both values must be doubles at run time.
 */
using System;
using SQLProcessing.Interpreting;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Parsing;
using SQLProcessing.Operators;
using SQLProcessing.Operators.ArithmeticOperators;

namespace SQLProcessing.Operators.ArithmeticOperators
{
	public class Multiply : ArithmeticOperator
	{
		private string[] _identifiers = new string[] {"*"};

		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			if (!(Left.Value is double) || !(Right.Value is double))
				throw new InvalidCastException(Operation.GetTypeErrorMessage(Left.Value.GetType(), this, Right.Value.GetType()));

			double l = (double)Left.Value;
			double r = (double)Right.Value;

			// Negative infinity is not mapped to 0 here, so NULL * 2 gives negative infinity and
			// NULL * 0 gives NaN.
			return l * r;
		}
	}
}
