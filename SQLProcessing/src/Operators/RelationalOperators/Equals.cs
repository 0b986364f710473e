/*
 * Equality operator, accepted as '=' or 'eq'. It requires both operands to have the same result
 * type and compares their values through the interpreter's Comparer.
 */
using SQLProcessing.Expressions;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;

namespace SQLProcessing.Operators.RelationalOperators
{
    public class Equals : RelationalOperator
    {
        public override string[] Identifiers { get { return _identifiers; } }
        private string[] _identifiers = new string[] { "=", "eq" };

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			var LeftType = Left.GetResultType();
			var RightType = Right.GetResultType();
			// An unknown type on either side skips the check instead of reporting an error.
			if (LeftType == null || RightType == null) { return; }
			if (!LeftType.Equals(RightType))
			{
				// The error is attached to this operator's own Tokens, which TryParse set after
				// parsing.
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
			return Interpreter.Comparer.Equals(Left.Value, Right.Value);
		}
	}
}
