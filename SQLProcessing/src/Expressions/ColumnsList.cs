using System;
using System.Collections.Generic;
using System.Linq;
using SQLProcessing.Interpreting;
using SQLProcessing.Expressions;
using SQLProcessing.Parsing;

namespace SQLProcessing.Expressions
{
	/// <summary>
	/// Contains a list of columns
	/// </summary>
	public class ColumnsList : Expression
	{
		#region Internal
		private Column[] _columns;

		#endregion
		#region Public

		/// <summary>
		/// Indicates a request to select all columns
		/// </summary>
		public const string SELECT_ALL_IDENTIFIER = "*";

		/// <summary>
		/// Returns a specific column at the specified index.
		/// </summary>
		public Column this[int Index] { get { return _columns[Index]; } set { _columns[Index] = value; }}

		/// <summary>
		/// Returns the number of columns stored in this statement.
		/// </summary>
		public int Count { get { if(_columns == null) return 0; return _columns.Length; } }

		/// <summary>
		/// Creates a new empty Columns instance.
		/// </summary>
		public ColumnsList() : base() { }

		/// <summary>
		/// Creates a new Columns instance from the specified list of columns.
		/// </summary>
		public ColumnsList(IEnumerable<Column> Columns) : this()
		{
			_columns = Columns.ToArray();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns an array of columns (Column[])
		/// </summary>
		/// <returns>Column[]</returns>
		public override Type GetResultType()
		{
			return typeof(Column[]);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Interpret(Interpreter Interpreter)
		{
			foreach(Column col in this)
				col.Interpret(Interpreter);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Parse(Parser Parser)
		{
			// Wording used in the error message when both identifiers and * appear.
			string ERROR_CONTENT = string.Format(@"Column or '{0}'", SELECT_ALL_IDENTIFIER);
			// This local list hides the field until it is stored at the end.
			List<Column> _columns = new List<Column>();
			while (true)
			{
				Column col = new Column();
				col.Parse(Parser);
				_columns.Add(col);

				// Once * is read the list stops, so "a, *" is reported as an error and nothing
				// after * is read.
				if (col.Identifier.Equals(SELECT_ALL_IDENTIFIER))
				{
					if (_columns.Count > 1)
					{
						// The error is placed at the token following *.
						TextTokenizer.Token tok = Parser.PeekToken(ERROR_CONTENT, 0);
						ParserError err = new ParserError(
							string.Format("Cannot use both identifiers and '{0}'", SELECT_ALL_IDENTIFIER), tok);
						Parser.Errors.Add(err);
					}
					break;
				}

				TextTokenizer.Token cTok = (Parser.PeekToken("Column or clause", 0));

				// The list ends at the first token that is not a comma, or at end of input.
				if (cTok == null || !cTok.Value.Equals(","))
					break;

				// Consumes the comma before reading the next column.
				Parser.ReadToken(null);
			}
			this._columns = _columns.ToArray();
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override bool Identify(Parser Parser)
		{
			TextTokenizer.Token c = Parser.PeekToken();
			if (c == null)
				return false;
			// A lone * is taken as a column list.
			if (c.Value.Equals(SELECT_ALL_IDENTIFIER)) // Select * from....
				return true;
			else if (c.Type != TextTokenizer.TokenType.Unknown)
				return false;

			// Otherwise it needs at least two names separated by a comma, so a single plain name
			// is not identified as a list.
			c = Parser.PeekToken(1);

			if (c == null || !c.Value.Equals(","))
				return false;

			c = Parser.PeekToken(2);

			if (c == null || c.Type != TextTokenizer.TokenType.Unknown)
				return false;

			return true;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Validate(Parser Parser)
		{
			// Parse may not have run, so an empty list is skipped.
			if(_columns != null)
			foreach(Column col in this)
				col.Validate(Parser);
		}
		#endregion

		#region Overrided
		public override string ToString()
		{
			return string.Join<Column>(",", _columns);
		}
		public override IEnumerator<Parsing.Parseable> GetEnumerator()
		{
			if(_columns != null)
			foreach(Column col in _columns)
				foreach(Parseable p in col)
					yield return p;
		}
		#endregion
	}

}
