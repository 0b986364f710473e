/*
 * Runs the SQL layer over small in-memory datasets: a Dataset becomes a table through ToSQLTable
 * and goes to SQLHelper, which either executes a statement or parses an expression for
 * SQLVariable, SQLFilter or EditSQLVariableAction. The DM fixture has four rows (Ann 25, Bo 40, Cy
 * 35, Di 18), and most expected values below come from those ages.
 */
using System.Linq;
using Common.DataActions;
using Common.SQL;
using Common.SQL.Functions;
using DataModel.Data;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.Formats.SASFormats.Defaults;
using SQLProcessing;
using SQLProcessing.Statements;
using Xunit;

namespace Common.Tests
{
    public class SQLTests
    {
        /// <summary>
        /// Wraps each raw value in a VariableContent in the given order, so row i of the column
        /// holds Values[i].
        /// </summary>
        static Variable Column(string Name, VariableType Type, params object[] Values)
        {
            return new Variable(Name, Values.Select(v => new VariableContent(v)).ToArray(), Type);
        }

        static Dataset DM()
        {
            return new Dataset("DM",
                Column("NAME", VariableType.Text, "Ann", "Bo", "Cy", "Di"),
                Column("AGE", VariableType.Number, 25.0, 40.0, 35.0, 18.0));
        }

        [Fact]
        public void ExecuteRunsASelectWithWhereOverADataset()
        {
            SQLHelper helper = new SQLHelper(DM().ToSQLTable());

            Statement statement = helper.Execute("SELECT NAME, AGE FROM DM WHERE AGE > 30");

            Assert.Empty(helper.Parser.Errors);
            // A Select statement keeps its result table in Query.Value, with columns in
            // SELECT-list order; only Bo (40) and Cy (35) are over 30.
            SQLDataTable result = (SQLDataTable)((Select)statement).Query.Value;
            Assert.Equal(new object[] { "Bo", "Cy" }, result.DataColumns[0].Values);
            Assert.Equal(new object[] { 40.0, 35.0 }, result.DataColumns[1].Values);
        }

        [Fact]
        public void SQLVariableFollowsTheDataItReads()
        {
            Dataset dm = DM();
            SQLVariable doubled = new SQLVariable("AGE2", new SQLHelper(dm.ToSQLTable()).ParseExpression("AGE * 2"), dm);
            // Inserting at index 0 moves AGE from index 1 to 2, which is why the edit below uses
            // Variables[2].
            dm.Variables.Insert(0, doubled);

            Assert.Equal(new object[] { 50.0, 80.0, 70.0, 36.0 }, doubled.Values.Select(v => v.Content));

            // Changing Ann's age from 25 to 30 must reach the derived column with no further call,
            // so its first value goes from 50 to 60.
            dm.Variables[2].Values[0] = new VariableContent(30.0);

            Assert.Equal(new object[] { 60.0, 80.0, 70.0, 36.0 }, doubled.Values.Select(v => v.Content));
        }

        // Column names are taken in any letter case, as the parser takes them.
        [Fact]
        public void ALowerCaseColumnNameReadsTheColumn()
        {
            Dataset dm = DM();

            SQLVariable age = new SQLVariable("AGE2", new SQLHelper(dm.ToSQLTable()).ParseExpression("age"), dm);

            Assert.Equal(new object[] { 25.0, 40.0, 35.0, 18.0 }, age.Values.Select(v => v.Content));
        }

        [Fact]
        public void ASingleResultIsRepeatedDownAllRows()
        {
            Dataset dm = DM();

            SQLVariable oldest = new SQLVariable("OLDEST", new SQLHelper(dm.ToSQLTable()).ParseExpression("Max(AGE)"), dm);

            Assert.Equal(new object[] { 40.0, 40.0, 40.0, 40.0 }, oldest.Values.Select(v => v.Content));
        }

        [Fact]
        public void FiltersHideRowsWhereTheExpressionIsFalseAndMergedFiltersHideBoth()
        {
            Dataset dm = DM();
            SQLHelper helper = new SQLHelper(dm.ToSQLTable());
            SQLFilter adults = new SQLFilter(helper.ParseExpression("AGE >= 20", true));
            SQLFilter notOldBo = new SQLFilter(helper.ParseExpression("NAME NOT IN ('Bo') OR AGE < 30", true));

            // Apply returns the indices of hidden rows: only Di (index 3, age 18) fails AGE >= 20,
            // only Bo (index 1, age 40) fails the second filter, and the merged filter hides the
            // union of both.
            Assert.Equal(new[] { 3 }, adults.Apply(dm).OrderBy(i => i));
            Assert.Equal(new[] { 1 }, notOldBo.Apply(dm).OrderBy(i => i));
            Assert.Equal(new[] { 1, 3 }, adults.Merge(notOldBo).Apply(dm).OrderBy(i => i));
        }

        [Fact]
        public void FormatFunctionsGiveFormattedValues()
        {
            Dataset dm = new Dataset("DM", Column("VISIT", VariableType.Number, 21915.0, 21916.0));
            dm.Variables[0].ApplicableFormat = new SASDateTimeFormat("DATE", 9, 0);
            SQLHelper helper = new SQLHelper(dm.ToSQLTable());

            Statement statement = helper.Execute("SELECT FormatAll(VISIT) FROM DM");
            SQLFilter filter = new SQLFilter(helper.ParseExpression("FORMAT(VISIT, GETFORMAT(VISIT)) NOT IN ('01JAN2020')", true));

            Assert.Empty(helper.Parser.Errors);
            SQLDataTable result = (SQLDataTable)((Select)statement).Query.Value;
            // FormatAll gives one value for the whole column, an array of every formatted value:
            // 21915 and 21916 under DATE9 give 01JAN2020 and 02JAN2020.
            Assert.Equal(new object[] { "01JAN2020", "02JAN2020" }, (object[])result.DataColumns[0].Values.Single());
            // Only row 0 formats to 01JAN2020, so it is the one row the filter hides.
            Assert.Equal(new[] { 0 }, filter.Apply(dm));
        }

        [Fact]
        public void EditSQLVariableActionChangesNameAndExpressionUndoably()
        {
            Dataset dm = DM();
            SQLHelper helper = new SQLHelper(dm.ToSQLTable());
            SQLVariable variable = new SQLVariable("AGE2", helper.ParseExpression("AGE * 2"), dm);
            dm.Variables.Add(variable);
            DataManager manager = new DataManager();
            manager.Project.Datasets.Add(dm);

            manager.Execute(new EditSQLVariableAction(dm, variable, "AGE3", helper.ParseExpression("AGE * 3")));

            // AGE * 3 on Ann's 25 gives 75, and the action marks the dataset with a Variable
            // change.
            Assert.Equal(("AGE3", 75.0, DataChanges.Variable), (variable.Name, variable.Values[0].Content, dm.Changes));
            manager.Undo();
            Assert.Equal(("AGE2", 50.0), (variable.Name, variable.Values[0].Content));
        }

        [Fact]
        public void RemoveCommentsKeepsMarkersInsideStrings()
        {
            // The line comment is removed up to, but not including, its newline, and the block
            // comment leaves no space behind, while the // inside the quoted string stays.
            Assert.Equal("SELECT \"a//b\" \n FROM T ",
                Comments.RemoveComments("SELECT \"a//b\" // note\n FROM /* old */T "));
        }
    }
}
