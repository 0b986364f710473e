/*
 * Membership test for 'in': the right side may be a literal list, a one-column table or a single
 * constant, and each case compares values with the interpreter's Comparer, so 3 and '3' count as
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Operators.RelationalOperators
{
	public class In : RelationalOperator
	{
		private string[] _identifiers = new string[]{ "in" };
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

			// && binds tighter than ||, so this reports an error when the right type is none of
			// the five allowed or the left type is none of the three allowed.
			if (RightResultType != typeof(DataSource) && RightResultType != typeof(object[]) && RightResultType != typeof(String) && RightResultType != typeof(double) && RightResultType != typeof(NullExpression)
				|| LeftResultType != typeof(double) && LeftResultType != typeof(String) && LeftResultType != typeof(NullExpression))
			{
				ParserError err = new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens);
				Parser.Errors.Add(err);
				return;
			}

			if (RightResultType == typeof(DataSource))
			{
				// A subquery has no value before it runs, so only a table is checked here.
				SQLDataTable DS = (SQLDataTable)Right.Value;
				if (DS != null && DS.DataColumns.Count != 1)
				{
					ParserError err = new ParserError("Operator 'IN' cannot be applied to an empty or multi-dimensional table", Tokens);
					Parser.Errors.Add(err);
				}
			}
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			Type RightResultType = Right.GetResultType();
			// A literal list is searched with the Comparer, e.g. 2 IN (1, 2) is true.
			if (RightResultType == typeof(object[]))
				return ((object[])Right.Value).Contains(Left.Value, Interpreter.Comparer);
			// This branch runs when the result type is DataSource, as checked by Validate.
			if (RightResultType == typeof(DataSource))
			{
				SQLDataTable DS = (SQLDataTable)Right.Value;
				if (DS.DataColumns.Count != 1)
					throw new Exceptions.InterpreterException("Operator 'IN' cannot be applied to an empty or multi dimensional operand");
				bool result = false;
				foreach (var val in DS.DataColumns[0].Values)
				{
					// Each table value first goes through PreProcessValue, so an int 3 becomes the
					// double 3.0 before it is compared with the left value.
					if (Interpreter.Comparer.Equals(Interpreter.PreProcessValue(val), Left.Value))
					{
						result = true;
						break;
					}
				}
				return result;
			}
			// A single constant on the right reduces IN to plain equality, e.g. 'a' IN 'a' is
			// true.
			if (ConstantExpression.ResultTypeIsConstant(Right.GetResultType()))
				return Interpreter.Comparer.Equals(Left.Value, Right.Value);

			throw new Exceptions.InterpreterException(Operation.GetTypeErrorMessage(Left.GetResultType(), this, RightResultType));
		}
	}
}
