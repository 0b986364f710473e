using SQLProcessing;
using SQLProcessing.Expressions;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using SQLProcessing.Statements;
using System.Collections.Generic;
using TextTokenizer;

namespace Common.SQL
{
    /// <summary>
    /// Defines a helper class for operating the SQL Processing library.
    /// </summary>
    public class SQLHelper
    {
        /// <summary>
        /// Gets the Scanner that will be used to parse SQL strings.
        /// </summary>
        Scanner scanner;

        /// <summary>
        /// Gets the Parser that was most recently used to parse an SQL
        /// string.
        /// </summary>
        public ExtendedParser Parser { get; protected set; }

        /// <summary>
        /// Gets or Sets the in-memory data files through which the SQL
        /// Helper will access data.
        /// </summary>
        public SQLDataTable[] DataTables { get; set; }

        /// <summary>
        /// Creates a new SQL Helper object with the specified tables.
        /// </summary>
        /// <param name="DataTables">The in-memory tables the SQL Helper
        /// may access.</param>
        public SQLHelper(params SQLDataTable[] DataTables)
        {
            scanner = new Scanner()
            {
                Errors = new List<ScannerException>()
            };

            this.DataTables = DataTables;
        }

        /// <summary>
        /// Parses an expression and converts the expression to a
        /// parse tree.
        /// </summary>
        /// <param name="Expression">The expression to parse.</param>
        /// <param name="EnsureEndOfFile">Whether the entire string should
        /// be an expression, otherwise the expression should be considered
        /// to be a substring.</param>
        /// <returns>The parsed expression, or <c>null</c> if the string
        /// could not be scanned.</returns>
        public Expression ParseExpression(string Expression, bool EnsureEndOfFile = false)
        {
            // The scanner is reused between calls, so old errors are cleared first.
            scanner.Errors.Clear();

            Token[] tokens = scanner.Scan(Expression);

            // The parser is created before the scan-error check so that scan errors can be
            // reported through Parser.Errors.
            Parser = new ExtendedParser(DataTables, tokens);

            if (scanner.Errors.Count > 0)
            {
                foreach (ScannerException exception in scanner.Errors)
                {
                    // On scan errors null is returned, and the caller must read Parser.Errors to
                    // find out why.
                    Parser.Errors.Add(new ParserError(exception.Message, tokens));
                }

                return null;
            }

            // Every table is pushed so that column names resolve against all supplied tables.
            foreach (SQLDataTable table in DataTables)
            {
                Parser.DatasetStack.Push(table);
            }

            Expression expression = Parser.ParseExpression(false);

            if (expression != null)
            {
                expression.Validate(Parser);
            }

            // Trailing tokens are reported as an error, but the partial expression is still
            // returned.
            if (EnsureEndOfFile && Parser.Index < Parser.Tokens.Length)
            {
                Parser.Errors.Add(new ParserError(
                    $"Expected end of file, found '{Parser.Tokens[Parser.Index]}'",
                    Parser.Tokens[Parser.Index]));
            }

            return expression;
        }

        /// <summary>
        /// Executes an SQL program
        /// </summary>
        /// <param name="Program">The SQL Program to execute.</param>
        /// <returns>The statement which can be interpreted, interpreted statement can also be obtained.</returns>
        public Statement Execute(string Program)
        {
            // The scanner is reused between calls, so old errors are cleared first, and scan errors
            // are reported through Parser.Errors.
            scanner.Errors.Clear();
            Token[] tokens = scanner.Scan(Program);
            Parser = new ExtendedParser(DataTables, tokens);
            foreach (ScannerException exception in scanner.Errors)
            {
                Parser.Errors.Add(new ParserError(exception.Message, tokens));
            }

            
            Interpreter interpreter = new Interpreter(DataTables);
            Statement statement = Parser.ParseStatement(false);

            statement.Validate(Parser);

            // The statement is interpreted only when scanning, parsing and validation produced no errors; it
            // is returned either way.
            if (Parser.Errors.Count == 0)
            {
                statement.Interpret(interpreter);
            }

            return statement;
        }
    }
}
