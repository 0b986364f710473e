/*
 * Base for words that modify an operator's result: Identify peeks at the next token, Parse
 * consumes it, the Validate overload that takes an Operator checks the pairing, and Apply
 * transforms the operator's result value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TextTokenizer;
using SQLProcessing.Parsing;
using SQLProcessing.Operators;

namespace SQLProcessing.Operators.OperatorModifiers
{
	public abstract class OperatorModifier : Parseable
	{
		public string Identifier { get; set; }

		protected abstract string[] Identifiers { get; }

		public override void Parse(Parser Parser)
		{
			Token Token = Parser.ReadToken("Operator modifier");
			// Matching is case-insensitive against the lower-case Identifiers, but the token's own
			// casing is kept; on a mismatch the error is added and Identifier stays unset.
			string ID = Token.Value.ToLower();
			if (!Identifiers.Contains(ID))
			{
				ParserError err = new ParserError(Parser.GetUnexpectedErrorString("Operator modifier", ID), Token);
				Parser.Errors.Add(err);
				return;
			}
			Identifier = Token.Value;
		}

		public override bool Identify(Parser Parser)
		{
			Token tok = Parser.PeekToken();
			if (tok == null)
				return false;
			return Identifiers.Contains(tok.Value.ToLower());
		}

		public override void Validate(Parser Parser)
		{
			return;
		}

		public abstract void Validate(Parser Parser, Operator Operator);

		public override IEnumerator<Parseable> GetEnumerator()
		{
			yield return this;
		}

		public override string ToString()
		{
			// Prints the first listed identifier in upper case, not the casing that was parsed.
			return Identifiers[0].ToUpper();
		}

		public abstract object Apply(object Value, Operator Operator);
	}
}
