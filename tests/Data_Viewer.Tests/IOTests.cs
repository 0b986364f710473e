using System;
using System.Data;
using System.IO;
using Data_Viewer.IO;
using Xunit;

namespace Data_Viewer.Tests
{
    public class IOTests
    {
        static string WriteFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        // The SQL window stores a CSV dataset as a table named after the file, with typed columns.
        [Fact]
        public void CsvBecomesATypedTableNamedAfterTheFile()
        {
            string path = WriteFile("people.csv", "id;height;name;\n1;1.5;\"Smith; J\"\n2;;Doe;x\n");

            DataTable table = IOMethods.ConvertCSVToDataTable(path, true, ';');

            Assert.Equal("people", table.TableName);
            Assert.Equal(new[] { "id", "height", "name", "D" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName, table.Columns[3].ColumnName });
            Assert.Equal(new[] { typeof(int), typeof(double), typeof(string), typeof(string) }, new[] { table.Columns[0].DataType, table.Columns[1].DataType, table.Columns[2].DataType, table.Columns[3].DataType });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(2, table.Rows[1][0]);
            Assert.Equal(1.5, table.Rows[0][1]);
            Assert.Equal(DBNull.Value, table.Rows[1][1]);
            Assert.Equal("Smith; J", table.Rows[0][2]);
        }

        // Without a header line the columns take the grid's names A, B, ...
        [Fact]
        public void CsvWithoutHeaderNamesColumnsLikeTheGrid()
        {
            string path = WriteFile("data.txt", "a,1\nb,2\n");

            DataTable table = IOMethods.ConvertCSVToDataTable(path, false, ',');

            Assert.Equal("A", table.Columns[0].ColumnName);
            Assert.Equal("B", table.Columns[1].ColumnName);
            Assert.Equal("a", table.Rows[0][0]);
            Assert.Equal(typeof(int), table.Columns[1].DataType);
        }

        // The R reader's string tables: the labels in the captions stay, a cell that is no number
        // keeps the column text, and a numeric column with a number too large for Int32 is Double.
        [Fact]
        public void SetColumnTypesKeepsCaptionsAndTypesFromEveryCell()
        {
            DataTable raw = new DataTable("frame");
            raw.Columns.Add("age").Caption = "Age in years";
            raw.Columns.Add("code");
            raw.Columns.Add("count");
            raw.Rows.Add("30", "7", "1");
            raw.Rows.Add("", "7b", "3000000000");

            DataTable typed = IOMethods.SetColumnTypes(raw);

            Assert.Equal("frame", typed.TableName);
            Assert.Equal("Age in years", typed.Columns["age"].Caption);
            Assert.Equal(typeof(int), typed.Columns["age"].DataType);
            Assert.Equal(DBNull.Value, typed.Rows[1]["age"]);
            Assert.Equal(typeof(string), typed.Columns["code"].DataType);
            Assert.Equal("7", typed.Rows[0]["code"]);
            Assert.Equal(typeof(double), typed.Columns["count"].DataType);
            Assert.Equal(3000000000.0, typed.Rows[1]["count"]);
        }
    }
}
