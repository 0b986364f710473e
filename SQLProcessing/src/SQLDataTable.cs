/*
 * A named table made of an ordered list of columns.
 */
using System.Collections.Generic;

namespace SQLProcessing
{
    public class SQLDataTable
    {
		public string Name { get; set; }

		public List<SQLDataColumn> DataColumns { get; set; }

		public SQLDataTable() : this(null) { }

		public SQLDataTable(string Name)
		{
			this.Name = Name;
			DataColumns = new List<SQLDataColumn>();
		}

		/// <summary>
		/// The params columns are appended to the list the chained constructor created.
		/// </summary>
		public SQLDataTable(string Name, params SQLDataColumn[] Columns) : this(Name)
		{
			DataColumns.AddRange(Columns);
		}
    }
}
