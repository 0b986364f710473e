using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using Microsoft.VisualBasic.FileIO;

namespace Data_Viewer.IO
{
    /// <summary>
    /// Turns delimited files and the string tables of the R reader into typed tables, as the SQL
    /// window stores them in SQLite.
    /// </summary>
    public static class IOMethods
    {
        /// <summary>
        /// The spreadsheet name of a 0-based column, as sheet columns are named: 0 gives A, 25 Z,
        /// 26 AA.
        /// </summary>
        public static string GetColumnName(int index)
        {
            return index.GetColumnLetter();
        }

        /// <summary>
        /// A copy of the table (name, column names and captions) whose columns are typed from their
        /// cells: Int32 when every non-empty cell is an integer, Double when every one is a number
        /// (invariant culture), else String. Empty cells of typed columns become DBNull.
        /// </summary>
        public static DataTable SetColumnTypes(DataTable table)
        {
            DataTable typed = new DataTable(table.TableName);
            foreach (DataColumn column in table.Columns)
            {
                string[] cells = table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column], CultureInfo.InvariantCulture))
                    .Where(c => !string.IsNullOrWhiteSpace(c)).ToArray();
                int integer;
                double number;
                Type type = cells.All(c => int.TryParse(c, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer)) ? typeof(int)
                    : cells.All(c => double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) ? typeof(double)
                    : typeof(string);
                typed.Columns.Add(column.ColumnName, type).Caption = column.Caption;
            }

            foreach (DataRow row in table.Rows)
            {
                typed.Rows.Add(typed.Columns.Cast<DataColumn>().Select(c =>
                {
                    string cell = Convert.ToString(row[c.Ordinal], CultureInfo.InvariantCulture);
                    if (c.DataType == typeof(string))
                        return row[c.Ordinal];
                    if (string.IsNullOrWhiteSpace(cell))
                        return DBNull.Value;
                    return Convert.ChangeType(cell, c.DataType, CultureInfo.InvariantCulture);
                }).ToArray());
            }
            return typed;
        }

        /// <summary>
        /// Reads a whole delimited file (fields may be quoted) into a typed table named after the
        /// file. The first line names the columns when hasHeader is set; other columns are named
        /// A, B, ... as the grid names them.
        /// </summary>
        public static DataTable ConvertCSVToDataTable(string path, bool hasHeader, char delimiter)
        {
            List<string[]> records = new List<string[]>();
            using (TextFieldParser parser = new TextFieldParser(path) { TrimWhiteSpace = false })
            {
                parser.SetDelimiters(delimiter.ToString());
                while (!parser.EndOfData)
                {
                    records.Add(parser.ReadFields());
                }
            }

            string[] header = hasHeader && records.Count > 0 ? records[0] : new string[0];
            DataTable table = new DataTable(Path.GetFileNameWithoutExtension(path));
            int columns = records.Select(r => r.Length).DefaultIfEmpty(0).Max();
            for (int i = 0; i < columns; i++)
            {
                table.Columns.Add(i < header.Length && header[i].Length > 0 ? header[i] : GetColumnName(i));
            }
            foreach (string[] fields in records.Skip(hasHeader ? 1 : 0))
            {
                table.Rows.Add(fields);
            }
            return SetColumnTypes(table);
        }
    }
}
