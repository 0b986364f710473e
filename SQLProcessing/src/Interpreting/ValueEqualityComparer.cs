using System;
using System.Collections.Generic;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Expressions.DataSources;

namespace SQLProcessing.Interpreting
{
	/// <summary>
	/// This class provides custom equality comparison for all values parsed by the SQL Processing class library.
	/// </summary>
	public class ValueEqualityComparer : System.Collections.Generic.IEqualityComparer<object>
	{

		/// <summary>
		/// Determines whether the specified Objects are equal.
		/// </summary>
		/// <param name="x">First Object</param>
		/// <param name="y">Second Object</param>
		public new bool Equals(object x, object y)
		{
			if (x == null)
				return y == null;
			if (y == null)
				return false;
			// Values of the same type use their own Equals, so "1.0" and "1" as strings stay
			// unequal.
			if (x.GetType() == y.GetType())
				return x.Equals(y);
			// NULL never equals a value of any other type.
			if (x.GetType() == typeof(NullExpression) || y.GetType() == typeof(NullExpression))
				return false;
			
			// Although all numbers are parsed as double in a SQLHandler, numbers in string format are parsed as string.  Therefore the need to convert a string to a number
			string x_str, y_str;
			double dbl;
			// Numeric text is turned into a double, so "5" equals 5.
			if (!(x is double) && Double.TryParse(x.ToString(), out dbl))
				x = dbl; // Set x as a double if it's not already a double but can be parsed as one.
			if (!(y is double) && Double.TryParse(y.ToString(), out dbl))
				y = dbl; // Set y as a double if it's not already a double but can be parsed as one.

			// G17 writes doubles with full precision, so values that differ only in the last bits
			// are unequal.
			if (x is double) // Include X number of decimal places in comparison.
				x_str = ((double)x).ToString("G17");
			else
				x_str = x.ToString();

			if (y is double) // Include X number of decimal places in comparison.
				y_str = ((double)y).ToString("G17");
			else
				y_str = y.ToString();

			return x_str.Equals(y_str);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. GetHashCode is suitable for use in hashing alogorithms and data structures like a hash table.
		/// </summary>
		/// <param name="obj">The Object for which to retrieve the hash code (Will specify its type)</param>
		public int GetHashCode(object obj)
		{
			// Matched to Equals: numbers and numeric text hash by their G17 text, other values by their text.
			if (obj == null)
				return 0;
			if (obj.GetType() == typeof(NullExpression))
				return obj.GetHashCode();
			double dbl;
			if (obj is double)
				dbl = (double)obj;
			else if (!Double.TryParse(obj.ToString(), out dbl))
				return obj.ToString().GetHashCode();
			if (dbl == 0)
				dbl = 0; // 0 and -0 are equal as doubles.
			return dbl.ToString("G17").GetHashCode();
		}
	}
}
