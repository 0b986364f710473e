using System;
using System.Collections.Generic;
using System.Linq;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Expressions
{
	/// <summary>
	/// Contains a list of expressions
	/// </summary>
	public class ExpressionsList : Expression
	{
		#region Internal

		private Expression[] _expressions;
		#endregion

		#region Public

		/// <summary>
		/// Returns a specific expression at the specified index.
		/// </summary>
		public Expression this[int Index] { get { return _expressions[Index]; } set { _expressions[Index] = value; } }

		/// <summary>
		/// Returns the number of expressions contained in this List instance.
		/// </summary>
		public int Count { get { if(_expressions == null) return 0; return _expressions.Length; } }

		/// <summary>
		/// Creates a new empty expression list
		/// </summary>
		public ExpressionsList() : base() { }

		/// <summary>
		/// Creates a new ExpressionsList from the specified list of expressions.
		/// </summary>
		public ExpressionsList(IEnumerable<Expression> Expressions) : this()
		{
			this._expressions = Expressions.ToArray();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns an array of expressions (Expression[])
		/// </summary>
		public override Type GetResultType()
		{
			return typeof(Expression[]);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Interpret(Interpreter Interpreter)
		{
			// Throws if the list was never parsed, because this loop does not check for null.
			foreach(Expression exp in this._expressions)
				exp.Interpret(Interpreter);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Parse(Parser Parser)
		{
			List<Expression> expressions = new List<Expression>();
			while(true)
			{
				// Each item is a full expression, so items may be arithmetic or comparisons.
				Expression exp = Parser.ParseExpression(false);
				expressions.Add(exp);

				var Token = Parser.PeekToken();
				
				// The list ends at the first token that is not a comma, or at end of input.
				if (Token == null || !Token.Value.Equals(","))
					break;

				Parser.ReadToken(null);
			}

			this._expressions = expressions.ToArray();
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override bool Identify(Parser Parser)
		{
			// Accepts any input, so it must only be tried where a list is expected.
			return true;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override void Validate(Parser Parser)
		{
			if(_expressions != null)
			foreach(Expression exp in _expressions)
				exp.Validate(Parser);
		}
		#endregion

		#region Overrided
		public override IEnumerator<Parsing.Parseable> GetEnumerator()
		{
			if(_expressions != null)
			foreach(Expression exp in _expressions)
				foreach(Parsing.Parseable p in exp)
					yield return p;
		}
		public override string ToString()
		{
			return string.Join<Expression>(",", _expressions);
		}
		#endregion
	}
}
