/*
 * Shared parse-time type check for the arithmetic operators that do not override it: both operands
 * must have a double result type, otherwise an error is added to the parser's list instead of
 * being thrown.
 */
using System;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.ArithmeticOperators
{
	public abstract class ArithmeticOperator : Operator
	{
		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			// A null result type on either side skips the check.
			if (LeftResultType == null)
				return;

			Type RightResultType = Right.GetResultType();
			if (RightResultType == null)
				return;

			if (LeftResultType != typeof(double) || RightResultType != typeof(double))
			{
				ParserError err = new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens);
				Parser.Errors.Add(err);
			}
		}
	}
}
