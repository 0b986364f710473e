using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Utilities;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// Reads and writes delimited text, one dataset a file. A field in double quotes may hold the
    /// delimiter, line breaks and doubled quotes. A column is numeric when every non-empty cell
    /// is a number (invariant culture), else text; an empty numeric cell is a missing value.
    /// </summary>
    public class CSVFileIO : DataFileIO
    {
        /// <summary>
        /// Records (lines) in one chunk, the header line included, both for a partial read and
        /// for <see cref="GetFileData"/>, so the first chunk is exactly what a partial read loaded.
        /// </summary>
        private const int ChunkLines = 10000;

        public CSVFileIO()
        {
            Name = "CSV";
            MultiSupport = false;
            SupportedInputFiles = new[] { ".csv" };
            SupportedOutputFiles = new[] { ".csv" };
            Delimiter = ',';
        }

        #region Read methods

        /// <summary>
        /// Reads the first chunk, or the whole file, into one dataset named after the file. The
        /// first line names the columns when <see cref="DataFileIO.HasHeader"/> is set; else they
        /// are named A, B, ... Z, AA, AB and so on.
        /// </summary>
        public override DataFile ReadDataFile(Stream Stream, bool LoadPartial)
        {
            List<List<string>> records = ReadRecords(new StreamReader(Stream, Encoding.UTF8, true), Delimiter)
                .Take(LoadPartial ? ChunkLines : int.MaxValue).ToList();

            List<string> header = HasHeader && records.Count > 0 ? records[0] : new List<string>();
            List<List<string>> rows = HasHeader ? records.Skip(1).ToList() : records;
            int columns = records.Select(r => r.Count).DefaultIfEmpty(0).Max();

            Variable[] variables = new Variable[columns];
            for (int k = 0; k < columns; k++)
            {
                string[] cells = rows.Select(r => k < r.Count ? r[k] : string.Empty).ToArray();
                double number;
                VariableType type = cells.All(c => string.IsNullOrWhiteSpace(c) || TryParse(c, out number)) ? VariableType.Numeric : VariableType.Text;
                string name = k < header.Count && header[k].Length > 0 ? header[k] : GetColumnName(k);
                variables[k] = new Variable(name, cells.Select((c, i) => new VariableContent(ToValue(c, type), i)).ToArray(), type);
            }

            FileStream file = Stream as FileStream;
            Dataset dataset = new Dataset(Path.GetFileNameWithoutExtension(file == null ? null : file.Name), variables)
            {
                Delimiter = Delimiter,
                HasHeader = HasHeader
            };
            return new DataFile(dataset.Name, file == null ? null : file.Name, dataset);
        }

        /// <summary>
        /// The file's records in tables of <see cref="ChunkLines"/> rows of text cells.
        /// </summary>
        public static IEnumerable<DataTable> GetFileData(string Path, char Delimiter)
        {
            using (StreamReader reader = new StreamReader(Path, Encoding.UTF8, true))
            {
                DataTable table = new DataTable();
                foreach (List<string> record in ReadRecords(reader, Delimiter))
                {
                    while (table.Columns.Count < record.Count)
                    {
                        table.Columns.Add();
                    }
                    table.Rows.Add(record.ToArray());

                    if (table.Rows.Count == ChunkLines)
                    {
                        yield return table;
                        table = new DataTable();
                    }
                }

                if (table.Rows.Count > 0)
                {
                    yield return table;
                }
            }
        }

        /// <summary>
        /// Appends the table's rows to the file's dataset, cell k to variable k.
        /// </summary>
        public override DataFile ReadRemainingDataFile(DataFile LoadedData, DataTable DataTable)
        {
            Dataset dataset = LoadedData.Datasets[0];
            int start = dataset.Observations;
            System.Data.DataRow[] rows = DataTable.Rows.Cast<System.Data.DataRow>().ToArray();

            for (int k = 0; k < dataset.Variables.Count; k++)
            {
                Variable variable = dataset.Variables[k];
                variable.Values.AddRange(rows.Select((r, i) => new VariableContent(ToValue(k < DataTable.Columns.Count ? r[k] as string : null, variable.Type), start + i)));
            }

            return LoadedData;
        }

        #endregion Read methods

        #region Write methods

        /// <summary>
        /// Writes the first dataset: a line of variable names, then a line a row. Fields that hold
        /// the delimiter, quotes or line breaks are quoted; missing values are empty.
        /// </summary>
        public override void WriteDataFile(DataFile File, Stream Stream)
        {
            Dataset dataset = File.Datasets[0];
            string delimiter = Delimiter.ToString();

            StreamWriter writer = new StreamWriter(Stream, new UTF8Encoding(false), 4096, true) { NewLine = "\r\n" };
            writer.WriteLine(string.Join(delimiter, dataset.Variables.Select(v => Quote(v.Name))));
            for (int row = 0; row < dataset.Observations; row++)
            {
                writer.WriteLine(string.Join(delimiter, dataset.Variables.Select(v => row < v.Values.Count ? Quote(ToField(v.Values[row].Content)) : string.Empty)));
            }
            writer.Flush();

            // A file opened for writing keeps its old length, so a longer old file is cut here.
            if (Stream.CanSeek)
            {
                Stream.SetLength(Stream.Position);
            }
        }

        #endregion Write methods

        #region Helpers

        /// <summary>
        /// Splits delimited text into records of fields.
        /// </summary>
        private static IEnumerable<List<string>> ReadRecords(TextReader Reader, char Delimiter)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int c;
            while ((c = Reader.Read()) >= 0)
            {
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append((char)c);
                    }
                    else if (Reader.Peek() == '"')
                    {
                        field.Append((char)Reader.Read());
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == Delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && Reader.Peek() == '\n')
                    {
                        Reader.Read();
                    }
                    fields.Add(field.ToString());
                    field.Clear();
                    yield return fields;
                    fields = new List<string>();
                }
                else
                {
                    field.Append((char)c);
                }
            }

            // The last line may end without a line break.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                yield return fields;
            }
        }

        private static bool TryParse(string Cell, out double Number)
        {
            return double.TryParse(Cell, NumberStyles.Float, CultureInfo.InvariantCulture, out Number);
        }

        /// <summary>
        /// The value of a cell in a column of the type: text as it is, a number, or for an empty
        /// numeric cell the missing value. A later chunk's text in a numeric column stays text.
        /// </summary>
        private static object ToValue(string Cell, VariableType Type)
        {
            double number;
            if (Type != VariableType.Numeric)
            {
                return Cell ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(Cell))
            {
                return double.NegativeInfinity;
            }
            return TryParse(Cell, out number) ? number : (object)Cell;
        }

        /// <summary>
        /// The text of a value for a field; doubles keep all their digits.
        /// </summary>
        private static string ToField(object Value)
        {
            if (Value == null || Value is double && double.IsNegativeInfinity((double)Value))
            {
                return string.Empty;
            }
            return Value is double ? ((double)Value).ToString("R", CultureInfo.InvariantCulture) : Value.ToText();
        }

        private string Quote(string Field)
        {
            if (Field == null || Field.IndexOfAny(new[] { Delimiter, '"', '\r', '\n' }) < 0)
            {
                return Field;
            }
            return "\"" + Field.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The spreadsheet name of a column: 0 gives A, 25 Z, 26 AA.
        /// </summary>
        private static string GetColumnName(int Index)
        {
            string name = string.Empty;
            for (int n = Index + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        #endregion Helpers
    }
}
