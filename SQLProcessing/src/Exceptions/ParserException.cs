/*
 * Parse-time exception that can point either to the offending token or to the parsed element. Each
 * constructor sets at most one of the two and leaves the other null.
 */
using SQLProcessing.Parsing;
using System;
using TextTokenizer;

namespace SQLProcessing.Exceptions
{
    public class ParserException : Exception
    {
        /// <summary>
        /// Gets or sets the associated token of this exception, if any.
        /// </summary>
        public Token Token { get; set; }
        public Parseable Parseable { get; set; }

        /// <summary>
        /// The cast selects the Token constructor; a bare null would be ambiguous between the Token
        /// and Parseable overloads.
        /// </summary>
        public ParserException(string Message) : this(Message, (Token)null)
        {
        }

        public ParserException(string Message, Parseable Parsed) : base(Message)
        {
            Token = null;
            Parseable = Parsed;
        }

        public ParserException(string Message, Token Token) : base(Message)
        {
            Parseable = null;
            this.Token = Token;
        }
    }
}
