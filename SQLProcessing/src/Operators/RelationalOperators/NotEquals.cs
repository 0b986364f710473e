/*
 * Inequality for '!=' or 'ne': Validate requires both result types to be identical, and Apply
 * negates the interpreter's Comparer, so a number and matching numeric text still compare equal at
 * run time.
 */
using System;
using System.Collections.Generic;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.RelationalOperators
{
	public class NotEquals : RelationalOperator
	{
		private string[] _identifiers = new string[] {"!=", "ne"};
		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			Type RightResultType = Right.GetResultType();

			if (LeftResultType == null || RightResultType == null)
				return;

			if (!LeftResultType.Equals(RightResultType))
			{
					Parser.Errors.Add(new ParserError(Operation.GetTypeErrorMessage(LeftResultType,this, RightResultType),Tokens));
			}
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			// Example: 2 != 3 gives true, while NULL != NULL gives false because both NULL values
			// are the same negative infinity double.
			return !Interpreter.Comparer.Equals(Left.Value, Right.Value);
		}
	}
}
