using System;
using System.Collections.Generic;
using System.Linq;
using SQLProcessing.Parsing;
using SQLProcessing.Interpreting;
using SQLProcessing.Operators;
using SQLProcessing.Operators.RelationalOperators;
using SQLProcessing.Expressions.DataSources;

namespace SQLProcessing.Expressions
{
	/// <summary>
	/// Specifies a NULL value
	/// </summary>
	public class NullExpression : ConstantExpression
	{
		/// <summary>
		/// Compared after upper-casing, so "null", "NULL" and "." all count as NULL.
		/// </summary>
		public static string[] Identifiers = new string[] { "NULL", "." };

		/// <summary>
		/// Returns the string repsesentation of the NULL value
		/// </summary>
		public string Identifier { get; set; }

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override IEnumerator<Parseable> GetEnumerator()
		{
			yield return this;
		}


		/// <summary>
		/// Returns typeof(NullExpression)
		/// </summary>
		public override Type GetResultType()
		{
			return typeof(NullExpression);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override bool Identify(Parser Parser)
		{
			TextTokenizer.Token Token = Parser.PeekToken();
			if (Token == null)
				return false;
			// Either a lone dot or the word null in any case is taken as NULL.
			return Token.Value.Equals(".") || Token.Value.ToLower().Equals(@"null");
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Interpret(Interpreter Interpreter)
		{
			return;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Parse(Parser Parser)
		{
			TextTokenizer.Token Token = Parser.ReadToken("Null");
			string ID = Token.Value.ToUpper();
			if (!Identifiers.Contains(ID))
			{
				// This error has no token position.
				Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("Null", Token.Value)));
			}
			// NULL is held as negative infinity; Plus and Minus treat that value as empty, so
			// arithmetic on a real negative infinity behaves the same way.
			Value = Double.NegativeInfinity;
			// Keeps the spelling as typed so ToString reproduces it.
			Identifier = Token.Value;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Validate(Parser Parser)
		{
			return;
		}

		/// <summary>
		/// Returns the string repsesentation of the NULL value
		/// </summary>
		public override string ToString()
		{
			return Identifier;
		}
	}
}
