/*
 * Division for the '/' token: both operand values must be doubles at run time, and the parse-time
 * type check comes from ArithmeticOperator.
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
	public class Divide : ArithmeticOperator
	{
		private string[] _identifiers = new string[] {"/"};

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

			// Follows double rules with no special cases, so 1 / 0 gives positive infinity and a
			// NULL operand's negative infinity is used as is.
			return l / r;
		}
	}
}
