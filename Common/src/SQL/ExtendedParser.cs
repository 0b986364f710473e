using Common.SQL.Functions;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Parsing;
using TextTokenizer;
using SQLProcessing;

namespace Common.SQL
{
    /// <summary>
    /// Defines a parser appropriate for the specific Convert SQL implementation.
    /// </summary>
    public class ExtendedParser : Parser
    {
        /// <summary>
        /// Creates a new SQL parser with undefined in-memory tables.
        /// </summary>
        public ExtendedParser(Token[] Tokens)
            : this(null, Tokens)
        { }

        /// <summary>
        /// Creates a new SQL parser with the specified tables.
        /// </summary>
        /// <param name="Datasets">The in-memory tables the SQL will access.</param>
        public ExtendedParser(SQLDataTable[] Datasets, Token[] Tokens)
            : base(Datasets, Tokens)
        { }

        /// <summary>
        /// Attempts to parse a function.
        /// </summary>
        /// <returns>The parsed function, if the tokens at the current index
        /// were representative of a valid function, <c>null</c> otherwise</returns>
        protected override Function TryParseFunction()
        {
            // Built-in functions take precedence; Format, GetFormat and FormatAll are tried only
            // when no built-in function matches.
            return base.TryParseFunction() ?? (Function)
                TryParse<Format>() ??
                (Function)TryParse<GetFormat>() ??
                (Function)TryParse<FormatAll>();
        }
    }
}
