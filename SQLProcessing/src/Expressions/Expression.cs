using System;
using SQLProcessing.Interpreting;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Parsing;

namespace SQLProcessing.Expressions
{
	/// <summary>
	/// A generic type of code block which provides a method for identifying whether a statement if of the described type, whether it's type is a conditional for
	/// checking if a row in a query should be selected, whether the value is constant, and whether it's a sub expression.
	/// </summary>
	public abstract partial class Expression : Parseable
	{
		/// <summary>
		/// Indicates whether the statement represents a constant value, such as a string literal, boolean result or numeral.
		/// </summary>
		public virtual bool IsConstant { get { if (Value == null) return false; return Value.GetType().Equals(GetResultType()); } }
		/// <summary>
		/// Indicates whether the statement is itself a true/false conditional value rather than a column data reference or constant.
		/// </summary>
		public virtual bool IsConditional { get { if (GetResultType() == null) return false; return GetResultType().Equals(typeof(bool)); } }
		/// <summary>
		/// If IsConstant is true, returns a evaluated object representing the constant value.  Otherwise returns the result of GetResultType method.
		/// </summary>
		public virtual object Value { get; set; }
	}

}
