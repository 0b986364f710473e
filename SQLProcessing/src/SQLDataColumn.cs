/*
 * A named column of values with an optional label, element type and caller-defined tag.
 */
using System;

namespace SQLProcessing
{
    public class SQLDataColumn
    {
		public string Name { get; set; }

		public string Label { get; set; }

		public object[] Values { get; set; }

		public Type Type { get; set; }

		public object Tag { get; set; }

		public SQLDataColumn() { }

		public SQLDataColumn(string Name) : this(Name, null) { }

		public SQLDataColumn(string Name, object[] Values) : this(Name, Values, null) { }

		/// <summary>
		/// Type and Label are left unset by every constructor.
		/// </summary>
		public SQLDataColumn(string Name, object[] Values, object Tag)
		{
			this.Name = Name;
			this.Values = Values;
			this.Tag = Tag;
		}

		public SQLDataColumn Copy()
		{
			var Column = new SQLDataColumn(Name);

			Column.Tag = Tag;
			Column.Type = Type;
			Column.Label = Label;
			// A new Values array is made, so replacing an element in the copy leaves the original
			// alone; the element objects themselves are shared.
			Column.Values = new object[Values.Length];
			Array.Copy(Values, Column.Values, Values.Length);

			return Column;
		}
    }
}
