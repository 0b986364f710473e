/*
 * Parse-time type check for the conditional operators such as And and Or: both operands must have
 * a bool result type, and a null result type, which other operators skip, also counts as a
 * mismatch and adds an error.
 */
using System;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.ConditionalOperators
{
	public abstract class ConditionalOperator : Operator
	{
		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			Type RightResultType = Right.GetResultType();

			if (LeftResultType != typeof (bool) || RightResultType != typeof (bool))
			{
				ParserError err = new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens);
				Parser.Errors.Add(err);
			}
		}
	}
}
