/*
 * Holds one parse problem: a message and the tokens it refers to. Parser collects these instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Parsing
{
    public class ParserError
    {
        public string Message { get; set; }

        public TextTokenizer.Token[] Tokens { get; set; }

        public ParserError() { }

        public ParserError(string Message) : this(Message, null) { }

        /// <summary>
        /// The cast forwards to the IEnumerable overload instead of calling this one again.
        /// </summary>
        public ParserError(string Message, params TextTokenizer.Token[] Tokens) : this(Message, (IEnumerable<TextTokenizer.Token>)Tokens) { }

        public ParserError(string Message, IEnumerable<TextTokenizer.Token> Tokens)
        {
            this.Message = Message;
            // ToArray takes a snapshot of lazy sources such as Tokens.Skip(Index); a null source
            // leaves Tokens null.
            if (Tokens != null) { this.Tokens = Tokens.ToArray(); }
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
