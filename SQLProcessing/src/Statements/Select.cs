/*
 * Top-level SELECT statement that wraps a SelectQuery, parses it, and then expects a terminal or
 * end of input. Validation, interpretation and enumeration go straight to the query. Merge folds
 * another Select into this one by combining their output expressions, FROM tables and WHERE
 * conditions.
 */
using SQLProcessing.Exceptions;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions.Aggregates;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Operators;
using SQLProcessing.Operators.ConditionalOperators;
using SQLProcessing.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Statements
{
    public class Select : Statement
    {
		public SelectQuery Query { get; set; }

		public override void Parse(Parser Parser)
		{
			Query = new SelectQuery();
			Query.Parse(Parser);

			VerifyTerminal(Parser);
        }

		/// <summary>
		/// Recognition is left to a throwaway SelectQuery, which only looks ahead.
		/// </summary>
		public override bool Identify(Parser Parser)
		{
			return new SelectQuery().Identify(Parser);
		}

		public override string ToString()
		{
			return Query == null ? "undefined" : Query.ToString();
		}

		public override void Validate(Parser Parser)
        {
			Query.Validate(Parser);
        }

		public override void Interpret(Interpreter Interpreter)
        {
			Query.Interpret(Interpreter);
		}

		/// <summary>
		/// Returns false when the two can't be combined: the other has no query, either expression
		/// list is missing, or the FROM tables differ.
		/// </summary>
		public bool Merge(Select Other)
		{
			if (Other.Query == null) { return false; }
			if (Query.Expressions == null || Other.Query.Expressions == null)
			{
				return false;
			}

			//	merge the expression lists
			if (Query.Expressions.Count == 1 && Query.Expressions[0] is Column && ((Column)Query.Expressions[0]).Identifier.Equals("*"))
			{
				Query.Expressions = Other.Query.Expressions;
			}
			else if (Other.Query.Expressions.Count > 1 || !(Other.Query.Expressions[0] is Column) || ((Column)Other.Query.Expressions[0]).Identifier != "*")
			{
				var ExpressionList = new List<Expression>();

				for (int i = 0; i < Query.Expressions.Count; i++)
				{
					ExpressionList.Add(Query.Expressions[i]);
				}
				for (int i = 0; i < Other.Query.Expressions.Count; i++)
				{
					ExpressionList.Add(Other.Query.Expressions[i]);
				}

				Query.Expressions = new ExpressionsList(ExpressionList);
			}

			//	merge the from sections
			if (Query.From == null)
			{
				Query.From = Other.Query.From;
				return true;
			}
			else if (Other.Query.From == null)
			{
				return true;
			}
			else if (!Query.From.Table.Identifier.Equals(Other.Query.From.Table.Identifier))
			{
				//	can't merge two FROM statement on different tables
				return false;
			}
			else if (Query.From.Where == null)
			{
				Query.From.Where = Other.Query.From.Where;
				return true;
			}
			else if (Other.Query.From.Where == null)
			{
				return true;
			}

			//	at this point we just need to see if we can combine the two WHERE statements
			Query.From.Where.Expression = new Conditional(
				Query.From.Where.Expression, new And(), new Bracket(Other.Query.From.Where.Expression)
			);

			return true;
		}

		/// <summary>
		/// Yields the query's nodes, not the Select itself.
		/// </summary>
		public override IEnumerator<Parseable> GetEnumerator()
		{
			foreach (var Item in Query)
			{
				yield return Item;
			}
		}
	}
}
