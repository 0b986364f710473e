/*
 * Checks the expression parser and interpreter against small two-column tables of doubles. Parse
 * turns text into a validated Expression and fails the test on any parser error or on tokens left
 * unread. Evaluate then runs that expression once per row by moving CurrentRow of a SelectQuery
 * pushed on a fresh Interpreter, and joins the row values with commas. The theory pins precedence
 * and associativity; the facts cover decimals under another culture, reuse on a second table,
 * mixed numeric types and parsing with errors ignored.
 */
using System.Linq;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using TextTokenizer;
using Xunit;

namespace SQLProcessing.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// Column a holds the given values and column b the fixed 10, 20, 50, 30; Evaluate takes
        /// its row count from column a, so a shorter list gives fewer rows.
        /// </summary>
        static SQLDataTable Table(params object[] A)
        {
            return new SQLDataTable("T",
                new SQLDataColumn("a", A) { Type = typeof(double) },
                new SQLDataColumn("b", new object[] { 10.0, 20.0, 50.0, 30.0 }) { Type = typeof(double) });
        }

        // Runs the expression once per row, as a filter or derived column does.
        static string Evaluate(Expression Expression, SQLDataTable Table)
        {
            var Interpreter = new Interpreter(Table);
            Interpreter.DatasetStack.Push(Table);
            var Query = new SelectQuery();
            Interpreter.RunningQueries.Push(Query);
            var Values = new object[Table.DataColumns[0].Values.Length];
            // No row is passed to Interpret: the row it reads is the pushed query's CurrentRow, so
            // the loop moves that counter and copies Value out after each run.
            for (Query.CurrentRow = 0; Query.CurrentRow < Values.Length; Query.CurrentRow++)
            {
                Expression.Interpret(Interpreter);
                Values[Query.CurrentRow] = Expression.Value;
            }
            // string.Join prints each value with ToString, so booleans come out as True/False and
            // whole doubles with no decimal part.
            return string.Join(",", Values);
        }

        static Expression Parse(string Text, SQLDataTable Table)
        {
            var Parser = new Parser(new[] { Table }, new Scanner().Scan(Text));
            Parser.DatasetStack.Push(Table);
            var Expression = Parser.ParseExpression();
            Expression.Validate(Parser);
            Assert.Empty(Parser.Errors);
            // Checking Index against the token count makes text with anything left after a
            // complete expression fail, not only text with errors.
            Assert.Equal(Parser.Tokens.Length, Parser.Index);
            return Expression;
        }

        /// <summary>
        /// Rows are a = 0, 2, 3, 4 and b = 10, 20, 50, 30; in the first case row 1 is True only if
        /// AND binds tighter, as a = 2 OR (b = 10 AND a = 3), since (a = 2 OR b = 10) AND a = 3
        /// gives False there; 1 - 2 - 3 = -4 shows left association, where right association would
        /// give 2.
        /// </summary>
        [Theory]
        [InlineData("a = 2 OR b = 10 AND a = 3", "False,True,False,False")]
        [InlineData("b = 20 AND a = 1 + 1", "False,True,False,False")]
        [InlineData("a NOT IN (2, 3) AND b > 10", "False,False,False,True")]
        [InlineData("1 = 1 AND 2 + 3 * 4 = 14", "True,True,True,True")]
        [InlineData("1 - 2 - 3", "-4,-4,-4,-4")]
        [InlineData("2 * 3 + 4 * 5", "26,26,26,26")]
        public void OperatorsGroupByPrecedence(string Text, string Expected)
        {
            var Table = ExpressionTests.Table(0.0, 2.0, 3.0, 4.0);

            Assert.Equal(Expected, Evaluate(Parse(Text, Table), Table));
        }

        [Fact]
        public void DecimalsReadAndWriteWithAPointInAnyCulture()
        {
            var Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so writing and re-parsing 1.5 only works if both
            // sides use a point whatever the culture; the finally restores the culture for later
            // tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var Table = ExpressionTests.Table(0.0, 2.0, 3.0, 4.0);
                var Written = Parse("a * 1.5 = 3", Table).ToString();

                // Only row 1 matches: a = 2 gives 2 * 1.5 = 3.
                Assert.Equal("False,True,False,False", Evaluate(Parse(Written, Table), Table));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = Culture;
            }
        }

        [Fact]
        public void ExpressionReadsTheCurrentTable()
        {
            var First = Table(1.0, 2.0, 3.0, 4.0);
            var Expression = Parse("a + 0", First);

            Assert.Equal("1,2,3,4", Evaluate(Expression, First));
            // The expression parsed against First yields the second table's values, so its column
            // reference must be resolved when it is interpreted, not fixed when parsed.
            Assert.Equal("5,6,7,8", Evaluate(Expression, Table(5.0, 6.0, 7.0, 8.0)));
        }

        [Fact]
        public void LongFloatAndByteValuesTakePartInArithmetic()
        {
            // Column a is typed double but holds a long, a float, a byte and a double; each must
            // be converted for the arithmetic, giving 0,1,2,3 and 2,3,4,5.
            var Table = ExpressionTests.Table(1L, 2f, (byte)3, 4.0);

            Assert.Equal("0,1,2,3", Evaluate(Parse("a - 1", Table), Table));
            Assert.Equal("2,3,4,5", Evaluate(Parse("a + 1", Table), Table));
        }

        [Fact]
        public void AnOperatorWithNothingBeforeItIsNoExpressionWhenErrorsAreIgnored()
        {
            var Parser = new Parser(new[] { Table(1.0) }, new Scanner().Scan("= 2"));

            // With true passed, text that starts with an operator must give null.
            Assert.Null(Parser.ParseExpression(true));
        }
    }
}
