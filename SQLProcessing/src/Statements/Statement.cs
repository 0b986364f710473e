/*
 * Base for parsed statements that the interpreter can also run.
 */
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Linq;

namespace SQLProcessing.Statements
{
    public abstract class Statement : Parseable, IInterpretable
    {
		public abstract void Interpret(Interpreter Interpreter);

		/// <summary>
		/// End of input counts as a valid end. Otherwise the next token is consumed and must be
		/// ';', with an error added if it is not.
		/// </summary>
		protected void VerifyTerminal(Parser Parser)
		{
			if (Parser.Index == Parser.Tokens.Length) { return; }

			var Terminal = Parser.ReadToken("terminal");
			if (!Parser.Terminals.Contains(Terminal.Value))
			{
				Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("terminal", Terminal.Value), Terminal));
			}
		}
	}
}
