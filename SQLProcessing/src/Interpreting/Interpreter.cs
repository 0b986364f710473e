using System;
using System.Collections.Generic;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Queries;

namespace SQLProcessing.Interpreting
{
	/// <summary>
	/// Holds the tables, scopes and equality rules used while a query is evaluated.
	/// </summary>
	public class Interpreter
	{
		/// <summary>
		/// A list of all datasets imported to the Interpreter instance
		/// </summary>
		public System.Collections.ObjectModel.Collection<SQLDataTable> Datasets { get; set; }
		/// <summary>
		/// A list of datasets yet to go out of scope
		/// </summary>
		public Stack<SQLDataTable> DatasetStack { get; set; }
		/// <summary>
		/// A list of all currently running queries.  This is used to evaluate which datasets are relevant to any particular reference.
		/// </summary>
		public Stack<Query> RunningQueries { get; set; }
		/// <summary>
		/// The Comparer to be used for evaluation of comparisons and equality operators.
		/// </summary>
		public ValueEqualityComparer Comparer { get; set; } = new ValueEqualityComparer();

		/// <summary>
		/// Creates a new Interpreter instance with no Datasets.
		/// </summary>
		public Interpreter()
		{
			DatasetStack = new Stack<SQLDataTable>();
			Datasets = new System.Collections.ObjectModel.Collection<SQLDataTable>();
			RunningQueries = new Stack<Query>();
		}

		/// <summary>
		/// Creates a new Interpreter instance with a pre-defined set of Datasets.
		/// </summary>
		/// <param name="Datasets">A list of data tables to be preset to the Interpreter instance</param>
		public Interpreter(params SQLDataTable[] Datasets)
			: this()
		{
			// Replaces the empty collection set by the default constructor with the given tables.
			this.Datasets = new System.Collections.ObjectModel.Collection<SQLDataTable>(new List<SQLDataTable>(Datasets));
		}

		/// <summary>
		/// Cleans up values that may cause problems down the line, such as type conversions for equality comparisons.
		/// </summary>
		/// <param name="Value">object value to be preprocessed</param>
		/// <returns>preprocessed object</returns>
		public object PreProcessValue(object Value)
		{
			if (Value == null)
				return null;

			// Converts these numeric types to double because literals are parsed as double and
			// same-type equality and arithmetic need matching types.
			if (Value is int || Value is short || Value is ushort || Value is decimal || Value is long || Value is float || Value is byte)
			{
				Value = System.Convert.ToDouble(Value);
			}

			return Value;
		}
	}
}
