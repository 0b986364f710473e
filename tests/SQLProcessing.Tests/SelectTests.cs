/*
 * Runs whole SELECT statements against one table T with double columns a = 0, 2, 3, 4 and b = 10,
 * 20, 50, 30. Run scans and parses the text, validates the statement if one was parsed, and
 * interprets it with a fresh Interpreter only when the parser reported no errors. Each test then
 * reads the result table from the Select's Query.Value or checks the errors.
 */
using System.Linq;
using SQLProcessing;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using SQLProcessing.Statements;
using TextTokenizer;
using Xunit;

namespace SQLProcessing.Tests
{
    public class SelectTests
    {
        static SQLDataTable Table()
        {
            return new SQLDataTable("T",
                new SQLDataColumn("a", new object[] { 0.0, 2.0, 3.0, 4.0 }) { Type = typeof(double) },
                new SQLDataColumn("b", new object[] { 10.0, 20.0, 50.0, 30.0 }) { Type = typeof(double) });
        }

        static (Statement, Parser, SQLDataTable) Run(string Text)
        {
            var Table = SelectTests.Table();
            var Parser = new Parser(new[] { Table }, new Scanner().Scan(Text));
            var Statement = Parser.ParseStatement();
            // ParseStatement may give null, hence the ?.; any error skips interpretation, so a
            // failing statement has no result.
            Statement?.Validate(Parser);
            if (Parser.Errors.Count == 0)
                Statement.Interpret(new Interpreter(Table));
            return (Statement, Parser, Table);
        }

        [Fact]
        public void SelectWithWhereGivesTheMatchingRows()
        {
            // Only row 1 (a 2, b 20) and row 3 (a 4, b 30) pass; row 2 has a 3 but b 50.
            var (Statement, Parser, _) = Run("SELECT a, b FROM T WHERE a > 1 AND b < 40");

            Assert.Empty(Parser.Errors);
            var Result = (SQLDataTable)((Select)Statement).Query.Value;
            Assert.Equal(new[] { "a", "b" }, Result.DataColumns.Select(c => c.Name));
            Assert.Equal(new object[] { 2.0, 4.0 }, Result.DataColumns[0].Values);
            Assert.Equal(new object[] { 20.0, 30.0 }, Result.DataColumns[1].Values);
        }

        [Fact]
        public void LinesEndingInLfOrCrLfParse()
        {
            var (Statement, Parser, _) = Run("SELECT a, b\r\nFROM T\nWHERE a > 1 AND b < 40");

            Assert.Empty(Parser.Errors);
            // Positions count every character: "SELECT a, b" is 11 long and CR LF take 11 and 12,
            // so FROM is at 13; "FROM T" runs to 18 and the lone LF is 19, putting WHERE at 20.
            Assert.Equal(13, Parser.Tokens.First(t => t.Value == "FROM").AbsolutePosition);
            Assert.Equal(20, Parser.Tokens.First(t => t.Value == "WHERE").AbsolutePosition);
            Assert.Equal(new object[] { 2.0, 4.0 }, ((SQLDataTable)((Select)Statement).Query.Value).DataColumns[0].Values);
        }

        [Theory]
        [InlineData("SELECT Max(b), Min(b), Mean(b) FROM T", new object[] { 50.0, 10.0, 27.5 })]
        [InlineData("SELECT Max(b), Min(b), Mean(b) FROM T WHERE a < 3", new object[] { 20.0, 10.0, 15.0 })]
        public void AggregatesOverDoublesGiveOneRow(string Text, object[] Expected)
        {
            var (Statement, Parser, _) = Run(Text);

            Assert.Empty(Parser.Errors);
            var Result = (SQLDataTable)((Select)Statement).Query.Value;
            Assert.Equal(Expected, Result.DataColumns.Select(c => Assert.Single(c.Values)));
        }

        [Theory]
        [InlineData("SELECT a FROM T WHERE a IN (SELECT a FROM T WHERE b > 25)", new object[] { 3.0, 4.0 })]
        [InlineData("SELECT a FROM T WHERE 3 IN (SELECT a FROM T)", new object[] { 0.0, 2.0, 3.0, 4.0 })]
        public void InMatchesTheValuesOfASubquery(string Text, object[] Expected)
        {
            var (Statement, Parser, _) = Run(Text);

            Assert.Empty(Parser.Errors);
            Assert.Equal(Expected, ((SQLDataTable)((Select)Statement).Query.Value).DataColumns[0].Values);
        }

        [Fact]
        public void UnknownColumnIsAParserError()
        {
            // T has no column c, so parsing or Validate must report it, and Run then skips
            // interpretation.
            var (_, Parser, _) = Run("SELECT a, c FROM T");

            Assert.NotEmpty(Parser.Errors);
        }
    }
}
