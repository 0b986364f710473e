/*
 * Runs the SAS helpers against one transport file that XptFile.Write makes for each test instance,
 * holding AGE and CODE with three rows, the last with a missing AGE. The tests read it into a
 * DataTable, turn SAS where clauses into DataView row filters, filter and search it in a grid
 * shown on a form, write it as a Word table and copy it into SQLite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace SAS.Tests
{
    public class SasTests
    {
        readonly string xpt = XptFile.Write();

        /// <summary>
        /// One column's values in row order.
        /// </summary>
        static object[] Column(DataTable dt, string name) => dt.Rows.Cast<DataRow>().Select(r => r[name]).ToArray();

        [Fact]
        public void XptDatasetReadsIntoATypedTable()
        {
            DataTable dt = CsSAS.SASDataset(xpt, out string message, out Hashtable varproperties);

            Assert.Equal("", message);
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(typeof(double), dt.Columns["AGE"].DataType);
            // The missing AGE in row 3 comes back as DBNull.
            Assert.Equal(new object[] { 70.5, -1.25, DBNull.Value }, Column(dt, "AGE"));
            Assert.Equal(new object[] { "C+D-1", "ab", "x" }, Column(dt, "CODE"));
            // Captions are the label, a line break, then the name in brackets.
            Assert.Equal("Age in years\n(AGE)", dt.Columns["AGE"].Caption);
            Assert.Equal("Code\n(CODE)", dt.Columns["CODE"].Caption);
        }

        [Fact]
        public void XptVariablePropertiesComeBackByColumnName()
        {
            CsSAS.SASDataset(xpt, out string message, out Hashtable varproperties);

            var age = (CsSAS.DataTableVarProperties)varproperties["AGE"];
            var code = (CsSAS.DataTableVarProperties)varproperties["CODE"];
            Assert.Equal(("Age in years", "8.1", CsSAS.SASVariableType.Numeric), (age.Label, age.Format, age.Type));
            Assert.Equal(("Code", "$8.", CsSAS.SASVariableType.Character, 8L), (code.Label, code.Format, code.Type, code.SAS_CHARACTER_OCTET_LENGTH));
        }

        /// <summary>
        /// Each case lists the CODE values that survive; "." is the missing value, which no
        /// comparison but "eq ." keeps, and ".5" is read as 0.5, so only 70.5 passes "&gt;= .5".
        /// </summary>
        [Theory]
        [InlineData("AGE ne 70.5", new[] { "ab" })]
        [InlineData("AGE eq .", new[] { "x" })]
        [InlineData("AGE ne .", new[] { "C+D-1", "ab" })]
        [InlineData("AGE >= .5", new[] { "C+D-1" })]
        [InlineData("AGE eq .5 or AGE ne .5", new[] { "C+D-1", "ab" })]
        [InlineData("AGE != . and CODE ne \"ab\"", new[] { "C+D-1" })]
        [InlineData("CODE in (\"ab\", \"x\")", new[] { "ab", "x" })]
        public void SasWhereBecomesARowFilter(string where, string[] codes)
        {
            DataTable dt = CsSAS.SASDataset(xpt, out string message);

            // The converted text has to be valid DataView row filter syntax, or setting RowFilter
            // throws.
            dt.DefaultView.RowFilter = CsData.ConvertSASToSQL(where);

            Assert.Equal(codes, dt.DefaultView.Cast<DataRowView>().Select(r => r["CODE"]));
        }

        [Fact]
        public void GridSearchTakesWildcardsAsTextAndFindsNoVariableWithNoRowShown()
        {
            var form = new System.Windows.Forms.Form();
            var grid = new DgvSASDataset { Dock = System.Windows.Forms.DockStyle.Fill };
            form.Controls.Add(grid);
            int nobs = -1;
            Exception error = null;
            // Opening waits until the form is shown so the grid has a window; the checks run in
            // DataFileOpened, and closing the form ends Application.Run.
            form.Shown += (sender, e) => grid.OpenData(xpt);
            grid.DataFileOpened += (sender, e) =>
            {
                try
                {
                    // "*" must match only a literal star, so "C+D*1" finds no row, not even
                    // "C+D-1".
                    grid.FilterData("C+D*1", DgvSASDataset.FilterDataType.Rows);
                    nobs = grid.NObsVisible;
                    // With no row shown, searching variable names must not throw; exceptions are
                    // caught because they would surface inside the message loop, and asserted
                    // after it ends.
                    grid.FindText("AGE", DgvSASDataset.FindTextType.Variables);
                }
                catch (Exception ex) { error = ex; }
                form.Close();
            };

            System.Windows.Forms.Application.Run(form);

            Assert.Null(error);
            Assert.Equal(0, nobs);
        }

        [Fact]
        public void DatasetIsWrittenAsAWordTable()
        {
            string docpath = Path.ChangeExtension(xpt, ".docx");

            Assert.True(new CsWordOpenXML().SASDatasetToWordDoc(xpt, docpath, out string message), message);

            using (var document = WordprocessingDocument.Open(docpath, false))
            {
                var cells = document.MainDocumentPart.Document.Body.Descendants<TableCell>().Select(c => c.InnerText);
                // Cells read row by row: an empty corner and the two names, then each row number
                // with its values; the missing AGE is an empty cell and numbers use the current
                // culture's formatting.
                Assert.Equal(new[] { "", "AGE", "CODE", "1", 70.5.ToString(), "C+D-1", "2", (-1.25).ToString(), "ab", "3", "", "x" }, cells);
                Assert.IsType<SectionProperties>(document.MainDocumentPart.Document.Body.LastChild);
            }
        }

        [X64Fact]
        public void DatasetGoesIntoSQLiteAndBack()
        {
            var log = new List<string>();
            // The table is named after the file without its extension, quoted.
            string table = "\"" + Path.GetFileNameWithoutExtension(xpt) + "\"";
            string message = null;

            string db = CsSQL.ConvertSASDatasetToSQLiteTable(new[] { xpt }, true, true, ref log);
            DataTable dt = CsSQL.GetDataTable("select * from " + table + " order by rowid", db);

            // AGE may come back from SQLite in another numeric type, so values are converted to
            // double, and DBNull to null, before comparing.
            Assert.Equal(new double?[] { 70.5, -1.25, null }, Column(dt, "AGE").Select(v => v == DBNull.Value ? (double?)null : Convert.ToDouble(v)));
            Assert.Equal(new object[] { "C+D-1", "ab", "x" }, Column(dt, "CODE"));
            Assert.True(CsSQL.ExecuteSQL(db, "delete from " + table + " where CODE = 'ab'", ref message), message);
            Assert.Equal(new object[] { "C+D-1", "x" }, Column(CsSQL.GetDataTable("select CODE from " + table, db), "CODE"));
            // The overload that also takes the file's base name returns the same rows.
            Assert.Equal(new object[] { "C+D-1", "x" }, Column(CsSQL.GetDataTable("select CODE from " + table, Path.GetFileNameWithoutExtension(xpt), db), "CODE"));
        }
    }
}
