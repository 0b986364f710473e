using System;
using SQLProcessing.Parsing;
using SQLProcessing.Interpreting;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Operations;

namespace SQLProcessing.Expressions
{
	/// <summary>
	/// An instance of this class specifies a literal value that is of a constant result type.
	/// </summary>
	public abstract class ConstantExpression : Expression
	{
		/// <summary>
		/// The result types that count as single constant values; IN uses this to accept a single
		/// right operand.
		/// </summary>
		public static bool ResultTypeIsConstant(Type ResultType)
		{
			return ResultType == typeof(double) ||
				   ResultType == typeof(string) ||
		           ResultType == typeof(bool) ||
		           ResultType == typeof(NullExpression);
		}
	}
}
