/*
 * Parses, validates, prints and interprets a FROM clause: the keyword, one Table data source, and
 * an optional WHERE clause that it holds. Parse records a parser error instead of throwing when no
 * table follows, and Validate, ToString and the enumerator skip whichever part is null. Interpret
 * runs only the table; the WHERE clause is parsed and validated here but not interpreted by this
 * method.
 */
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Clauses
{
    public class From : Clause
    {
        public Table Table { get; set; }
        public Where Where { get; set; }

        public override bool Identify(Parser Parser)
        {
            return null != Parser.PeekIdentifier("From");
        }

        public override void Parse(Parser Parser)
        {
            //read the token
            Parser.ReadIdentifier("From");

            //find the data source
            Table = Parser.TryParse<Table>();
            if (Table == null)
            {
                // At end of input the peeked token is null, so "EOF" is used as the found value in
                // the error message.
                TextTokenizer.Token token = Parser.PeekToken();
                string value = token == null ? "EOF" : token.Value;
                ParserError pe = new ParserError(Parser.GetUnexpectedErrorString("Data source", value), token);
                Parser.Errors.Add(pe);
            }

            //find the where clause in the next token
            TextTokenizer.Token t = Parser.PeekToken();
            // A WHERE is only looked for when another token exists and it is not one of the
            // parser's terminal tokens; otherwise the clause ends here.
            if (t != null && !Parser.Terminals.Contains(t.Value))
            {
                Where where = new Where();
                // Where is assigned only when Identify matches, so an unrelated next token is left
                // unread and Where stays null.
                if (where.Identify(Parser))
                {
                    where.Parse(Parser);
                    Where = where;
                }
            }
        }

        public override void Validate(Parser Parser)
        {
            if (Table != null)
                Table.Validate(Parser);
            if (Where != null)
                Where.Validate(Parser);
        }

        public override void Interpret(Interpreter Interpreter)
        {
            Table.Interpret(Interpreter);
        }

        public override string ToString()
        {
            string value = string.Format("FROM {0}", Table);
            if (Where != null)
                value += " " + Where.ToString();

            return value;
        }

        /// <summary>
        /// Yields the table's parseables first, then the where clause's, skipping whichever is
        /// null.
        /// </summary>
        public override IEnumerator<Parseable> GetEnumerator()
        {
            if(Table != null)
                foreach (Parseable parseable in Table)
                    yield return parseable;

            if (Where != null)
                foreach (Parseable parseable in Where)
                    yield return parseable;
        }

        public From() : base()
        {

        }
    }
}
