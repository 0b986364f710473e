/*
 * SQL-style LIKE: the pattern is turned into an anchored regular expression and matched against
 * the text of the left value, case-insensitively because both are lower-cased.
 */
using System;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System.Text.RegularExpressions;

namespace SQLProcessing.Operators.RelationalOperators
{
	public class Like : RelationalOperator
	{
		private string[] _identifier = new string[]{"like"};

		public override string[] Identifiers
		{
			get { return _identifier; }
		}

		public override void Validate(Parser Parser, Expression Left, Expression Right)
		{
			Type LeftResultType = Left.GetResultType();
			Type RightResultType = Right.GetResultType();

			if (LeftResultType == null || RightResultType == null)
				return;

			if (RightResultType == typeof(string))
			{
				if (LeftResultType == typeof (string) || LeftResultType == typeof (double))
					return;
			}

			ParserError err = new ParserError(Operation.GetTypeErrorMessage(LeftResultType, this, RightResultType),Tokens);
			Parser.Errors.Add(err);
		}

		public override object Apply(Interpreter Interpreter, Expression Left, Expression Right)
		{
			string str = Left.Value.ToString().ToLower();
			string pattern = Right.Value.ToString().ToLower();

			string special = @"[%_]|\[[^]]*\]";

			// A pattern with no %, _ or bracket set is wrapped in % signs, so 'ab' matches any
			// text that contains ab.
			if (!new Regex(special).IsMatch(pattern))
				pattern = "%" + pattern + "%";

			// % becomes .*, _ becomes ., a bracket set is kept as a regex class and other text is
			// escaped, so 'a_c%' becomes ^a.c.*$ and matches "abcd".
			string pattern2 = Regex.Replace(pattern,
				special + @"|[^%_[]+|\[",
				match => match.Value == "%" ? ".*" : match.Value == "_" ? "." :
					match.Value.StartsWith("[") && match.Value.EndsWith("]") ? match.Value :
					Regex.Escape(match.Value));
			return new Regex("^" + pattern2 + "$").IsMatch(str);
		}
	}
}
