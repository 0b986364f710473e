/*
 * Subtraction for the '-' token, checked at parse time by ArithmeticOperator and applied to two
 * double values at run time.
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
	public class Minus : ArithmeticOperator
	{
		private string[] _identifiers = new string[] { "-" };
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

			// NullExpression.Parse stores negative infinity as NULL's value, so either side equal
			// to it counts as 0: NULL - 5 gives -5.
			if (Double.IsNegativeInfinity(l))
				l = 0;

			if (Double.IsNegativeInfinity(r))
				r = 0;

			return l - r;
		}
	}
}
