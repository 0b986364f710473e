using DataModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;
using SQLProcessing;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class Extensions
    {
        /// <summary>
        /// Returns an in-memory SQL table representing this data instance.
        /// </summary>
        /// <returns>An in-memory SQL table representing this data instance.</returns>
        public static SQLDataTable ToSQLTable(this Dataset Dataset)
        {
            SQLDataTable table = new SQLDataTable(Dataset.Name);

            IEnumerable<Variable> variables = Dataset.AllVariables();

            table.DataColumns = new List<SQLDataColumn>();

            foreach (Variable variable in variables)
            {
                SQLDataColumn column = new SQLDataColumn(
                    variable.Name,
                    (from vc in variable.Values
                     select vc.Content).ToArray(),
                    variable)
                {
                    Type = variable.Type == VariableType.Number ? typeof(double) : typeof(string)
                };

                // SAS variables pass their label on; group variables show up to three inner names,
                // e.g. "a, b, c ..." for four or more.
                if (variable is SASVariable)
                {
                    column.Label = (variable as SASVariable).Label;
                }
                else if (variable is GroupVariable)
                {
                    GroupVariable group = (GroupVariable)variable;

                    column.Label = string.Join(", ", from v in @group.InnerVariables.Take(3)
                                                     select v.Name);

                    if (group.InnerVariables.Count > 3)
                    {
                        column.Label += " ...";
                    }
                }

                column.Tag = variable;

                table.DataColumns.Add(column);
            }


            return table;
        }

        /// <summary>
        /// Returns the excel column index representation of this number,
        /// where 0 = A, 1 = B etc.
        /// </summary>
        /// <param name="Index">The index to get the column index of.</param>
        /// <returns>The string representation of the index, formatted in the
        /// same manner as a column index.</returns>
        public static string GetColumnLetter(this int Index)
        {
            // This is a bijective base-26 conversion from a 0-based index. Example: 0 gives "A",
            // 25 gives "Z", 26 gives "AA", 27 gives "AB".
            int dividend = Index + 1;
            string columnName = string.Empty;
            int modulo;

            while (dividend > 0)
            {
                // Subtracting one before the modulo maps 1..26 onto A..Z, because this numbering
                // has no zero digit.
                modulo = (dividend - 1) % 26;
                columnName = ((char)(65 + modulo)).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Unlike GetColumnLetter, the index is 1-based: 1 gives "A", 27 gives "AA", and 0 or a
        /// negative number gives an empty string.
        /// </summary>
        public static string GetColumnLetterFixed(this int Index)
        {
            string columnName = string.Empty;
            int modulo;

            while (Index > 0)
            {
                modulo = (Index - 1) % 26;
                columnName = ((char)(65 + modulo)).ToString() + columnName;
                Index = (Index - modulo) / 26;
            }

            return columnName;
        }
    }
}
