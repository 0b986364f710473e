/*
 * Binary node that chains two statements. Parser.ParseStatement builds it with Left as the first
 * statement and Right as the rest. Validation, interpretation and enumeration visit Left before
 * Right.
 */
using SQLProcessing.Exceptions;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions.Aggregates;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SQLProcessing.Statements
{
    public class Sequence : Statement
    { 
		public Statement Left { get; set; }

		public Statement Right { get; set; }

		public Sequence() { }

		public Sequence(Statement Left, Statement Right)
		{
			this.Left = Left;
			this.Right = Right;
		}

		/// <summary>
		/// Fills only the sides still empty, so a Sequence built with both statements parses
		/// nothing.
		/// </summary>
		public override void Parse(Parser Parser)
		{
			if (Left == null)
			{
				Left = Parser.ParseStatement();
			}
			if (Right == null)
			{
				Right = Parser.ParseStatement();
			}
        }

		public override bool Identify(Parser Parser)
		{
			// Fits whenever unread tokens remain.
			return Parser.Index != Parser.Tokens.Length;
		}

		public override void Validate(Parser Parser)
		{
			// A side can be null when ParseStatement failed to find a statement.
			if (Left != null)
			{
				Left.Validate(Parser);
			}
			if (Right != null)
			{
				Right.Validate(Parser);
			}
		}

		public IEnumerable<Statement> GetStatements()
		{
			// Lists the two sides in order, skipping null ones.
			var Items = new Statement[] { Left, Right };

			for (int i = 0; i < Items.Length; i++)
			{
				if (Items[i] == null) { continue; }

				if (Items[i] is Sequence)
				{
					var Sequence = (Sequence)Items[i];

					foreach (var Statement in Sequence)
					{
						yield return (Statement)Statement;
					}
				}
				else
				{
					yield return Items[i];
				}
			}
		}

		public override void Interpret(Interpreter Interpreter)
		{
			// Runs the left statement to completion before the right one.
			Left.Interpret(Interpreter);
			Right.Interpret(Interpreter);
        }

		public override IEnumerator<Parseable> GetEnumerator()
		{
			if (Left != null)
			{
				foreach (var Item in Left)
				{
					yield return Item;
				}
			}

			if (Right != null)
			{
				foreach (var Item in Right)
				{
					yield return Item;
				}
			}
		}
	}
}
