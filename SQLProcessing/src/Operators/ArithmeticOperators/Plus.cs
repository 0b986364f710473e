/*
 * Addition and string concatenation for the '+' token: two numbers are summed, any other pairing
 * is joined as text, and NULL acts as 0 or as an empty side.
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
	public class Plus : ArithmeticOperator // Also handles concatentation
	{
		private string[] _identifiers = new string[] {"+"};

		public override string[] Identifiers
		{
			get { return _identifiers; }
		}

		/// <summary>
		/// Overrides the numeric-only base check so that each side may be a double or a string in
		/// any mix, e.g. 'a' + 1 passes; a null result type on either side skips the check.
		/// </summary>
		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			if (LeftResultType == null)
				return;

			Type RightResultType = Right.GetResultType();
			if (RightResultType == null)
				return;

			if((LeftResultType != typeof(double) && LeftResultType != typeof(String))
				|| (RightResultType != typeof(double) && RightResultType != typeof(String)))
			{
				ParserError err = new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens);
				Parser.Errors.Add(err);
			}
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			if(Left.Value is double && Right.Value is double)
			{
				double l = (double)Left.Value;
				double r = (double)Right.Value;

				if (Double.IsNegativeInfinity(l))
					l = 0;

				if (Double.IsNegativeInfinity(r))
					r = 0;

				return l + r;
			}
			else
			{
				// NULL's negative infinity value is dropped, so 'abc' + NULL gives "abc";
				// otherwise both values become text and are joined, so 'a' + 1 gives "a1".
				if (Left.Value is double && Double.IsNegativeInfinity((double)Left.Value))
					return Right.Value.ToString();
				if (Right.Value is double && Double.IsNegativeInfinity((double)Right.Value))
					return Left.Value.ToString();
				return Left.Value.ToString() + Right.Value.ToString();
			}
		}
	}
}
