/*
 * Turns a token array into a syntax tree by moving a shared cursor, Index, forward through it.
 * Node classes call back into the parser. TryParse asks a fresh node whether it fits at the cursor
 * through Identify, lets it consume tokens through Parse, and stamps it with the slice it used.
 * Problems are collected in Errors rather than thrown, so parsing keeps going and callers inspect
 * Errors afterwards. Expressions are first read left to right as a chain, then regrouped by
 * operator priority in ApplyOperationsOrder.
 */
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions.Aggregates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace SQLProcessing.Parsing
{
    public class Parser
    {
		/// <summary>
		/// The only token VerifyTerminal accepts after a statement.
		/// </summary>
		public static readonly string[] Terminals = new string[] { ";" };

		public TextTokenizer.Token[] Tokens { get; protected set; }

        public Collection<ParserError> Errors { get; protected set; }

        public Collection<SQLDataTable> Datasets { get; set; }

        public Stack<SQLDataTable> DatasetStack { get; set; }

		/// <summary>
		/// Position of the next unread token. It equals Tokens.Length at end of input, which
		/// ParseStatement and Sequence use as their stop test.
		/// </summary>
		public int Index { get; set; }

        public Parser(TextTokenizer.Token[] Tokens) : this(null, Tokens) { }

        public Parser(SQLDataTable[] Datasets, TextTokenizer.Token[] Tokens)
        {
            // Copies the given array into a new list, so adding tables later leaves the caller's
            // array untouched; null gives an empty collection.
            if (Datasets != null) { this.Datasets = new Collection<SQLDataTable>(new List<SQLDataTable>(Datasets)); }
            else { this.Datasets = new Collection<SQLDataTable>(); }

            this.Tokens = Tokens;

            Errors = new Collection<ParserError>();
            DatasetStack = new Stack<SQLDataTable>();
        }

		public Statements.Statement ParseStatement(bool IgnoreError = false)
		{
			// Only SELECT statements are recognized.
			var Statement = TryParse<Statements.Select>();
			if (Statement == null)
			{
				if (!IgnoreError)
				{
					// Reports the whole unread remainder as the error's tokens.
					Errors.Add(new ParserError("Expected statement", Tokens.Skip(Index)));
				}
				return null;
			}

			if (Index == Tokens.Length)
			{
				return Statement;
			}

			// More input after a statement nests the rest to the right, so three statements give
			// Sequence(first, Sequence(second, third)).
			return new Statements.Sequence { Left = Statement, Right = ParseStatement() };
		}

		public Expression ParseExpression(bool IgnoreError = false)
        {
            var Expression = TryParseExpression();
            if (Expression == null && !IgnoreError)
            {
                // Points the error at the last consumed token, clamped at 0 when nothing was read.
                // At end of input the message says 'EOF' instead of that token's text.
                var TokenIndex = Math.Max(0, Index - 1);
                Errors.Add(new ParserError(
                    GetUnexpectedErrorString("Expression", Index == Tokens.Length ? "EOF" : Tokens[TokenIndex].Value),
                    Tokens[TokenIndex]
                ));
            }
            else if (Expression != null)
            {
                // After a primary expression, tries to extend it into a binary operation. The
                // chain comes back read left to right, so ApplyOperationsOrder regroups it.
                var Operation = TryParseOperation(Expression);
                if (Operation != null)
                {
                    Expression = ApplyOperationsOrder(Operation);
                }
            }

            return Expression;
        }

		public Expressions.Functions.Function ParseFunction(bool IgnoreError = false)
		{
			// Same pattern as ParseExpression, for function calls only and without the operation
			// step.
			var Function = TryParseFunction();
			if (Function == null && !IgnoreError)
			{
				var TokenIndex = Math.Max(0, Index - 1);
				Errors.Add(new ParserError(
					GetUnexpectedErrorString("Function", Index == Tokens.Length ? "EOF" : Tokens[TokenIndex].Value),
					Tokens[TokenIndex]
				));
			}

			return Function;
		}

        public Operators.Operator ParseOperator(bool IgnoreError = false)
        {
            var Operator = TryParseOperator();
            if (Operator == null && !IgnoreError)
            {
                var TokenIndex = Math.Max(0, Index - 1);
                Errors.Add(new ParserError(
                    GetUnexpectedErrorString("Operator", Index == Tokens.Length ? "EOF" : Tokens[TokenIndex].Value),
                    Tokens[TokenIndex]
                ));
            }

            return Operator;
        }

        public Operators.OperatorModifiers.OperatorModifier ParseOperatorModifier(bool IgnoreError = false)
        {
            var OperatorModifier = TryParseOperatorModifier(false); 
            if (OperatorModifier == null && !IgnoreError)
            {
                Errors.Add(new ParserError(
                    GetUnexpectedErrorString("Operator modifier", Index == Tokens.Length ? "EOF" : Tokens[Index - 1].Value),
                    Tokens[Index - 1]
                ));
            }

            return OperatorModifier;
        }

		public T TryParse<T>() where T : Parseable, new()
		{
			// A fresh node is made for every attempt, so a failed Identify leaves no state behind.
			var Item = new T();
			if (Item.Identify(this))
			{
				var StartIndex = Index;
				Item.Parse(this);
				// Records exactly the tokens Parse consumed, from the saved start to the new
				// cursor; a node that added errors is still returned.
				Item.Tokens = Tokens.Skip(StartIndex).Take(Index - StartIndex).ToArray();
				return Item;
			}

			return default(T);
		}

		public Parseable TryParse(Type Type)
		{
			// Same as TryParse<T>, but the type is chosen at run time. It needs a public
			// parameterless constructor and must derive from Parseable.
			var Parseable = Activator.CreateInstance(Type) as Parseable;
			if (Parseable == null) { throw new InvalidCastException("Type must be a type of parseable"); }

			if (Parseable.Identify(this))
			{
				var StartIndex = Index;
				Parseable.Parse(this);
				Parseable.Tokens = Tokens.Skip(StartIndex).Take(Index - StartIndex).ToArray();
				return Parseable;
			}

			return null;
		}

		public T TryParse<T>(Expression Left) where T : Expressions.Operations.Operation, new()
		{
			var Operation = new T();
			// Identify is given the already parsed left operand, and Left is set before Parse so
			// the operation can use it.
			if (Operation.Identify(this, Left))
			{
				Operation.Left = Left;

				var StartIndex = Index;
				Operation.Parse(this);
				// The operation's tokens start with the left operand's tokens, so the node spans
				// the whole expression.
				Operation.Tokens = Left.Tokens.Concat(
					Tokens.Skip(StartIndex).Take(Index - StartIndex)
				).ToArray();

				return Operation;
			}

			return default(T);
		}

        /// <summary>
        /// Rebuilds a left-to-right chain into a tree that follows GetOperatorPriority, using one
        /// stack of operands and one of pending operations. The elements are read as an operand,
        /// then repeated pairs of an operator (optionally preceded by a modifier) and an operand.
        /// For example, a + b * c reads as [a, +, b, *, c]. '*' outranks '+', so nothing is reduced
        /// before it, and the final reductions give a + (b * c). For a - b - c, the second '-'
        /// first reduces a - b, giving (a - b) - c.
        /// </summary>
        public Expressions.Operations.Operation ApplyOperationsOrder(Expressions.Operations.Operation Operation)
        {
            var Items = Operation.GetElements().ToArray();
            var Operands = new Stack<Expression>();
            var Operations = new Stack<Expressions.Operations.Operation>();
            // Joins the newest pending operation with the two newest operands.
            void Reduce() { var Top = Operations.Pop(); Top.Right = Operands.Pop(); Top.Left = Operands.Pop(); Operands.Push(Top); }

            Operands.Push((Expression)Items[0]);
            // Step 2 skips one operator and one operand; a modifier pushes i one further and
            // belongs to the operator after it.
            for (int i = 1; i < Items.Length; i += 2)
            {
                var OperatorModifier = Items[i] as Operators.OperatorModifiers.OperatorModifier;
                if (OperatorModifier != null) { i += 1; }

                // Fresh operation nodes are built from each operator rather than reusing the
                // parsed ones.
                var NewOperation = GetOperation((Operators.Operator)Items[i]);
                NewOperation.OperatorModifier = OperatorModifier;

                // Pending operations of equal or higher priority are closed first, so equal
                // priority groups left to right.
                while (Operations.Count > 0 && GetOperatorPriority(Operations.Peek().Operator) >= GetOperatorPriority(NewOperation.Operator)) { Reduce(); }
                Operations.Push(NewOperation);
                Operands.Push((Expression)Items[i + 1]);
            }
            while (Operations.Count > 0) { Reduce(); }

            // The single remaining operand is the root of the rebuilt tree.
            return (Expressions.Operations.Operation)Operands.Pop();
        }

        /// <summary>
        /// Higher binds tighter: * and / are 6, + and - are 5, anything else is 4, 'and' is 3 and
        /// 'or' is 2. The switch keys on the first entry of Identifiers, not on the text as
        /// written, so 'eq' ranks the same as '='.
        /// </summary>
        protected virtual int GetOperatorPriority(Operators.Operator Operator)
        {
            switch (Operator.Identifiers[0].ToLower())
            {
                case "*":
                case "/":
                    return 6;
                    
                case "+":
                case "-":
                    return 5;

                case "and":
                    return 3;

                case "or":
                    return 2;

                default:
                    return 4;
            }
        }

        /// <summary>
        /// Arithmetic operators make Arithmetic nodes; every other operator, relational or logical,
        /// makes a Conditional.
        /// </summary>
        protected virtual Expressions.Operations.Operation GetOperation(Operators.Operator Operator)
        {
            Expressions.Operations.Operation Operation;
            if (Operator is Operators.ArithmeticOperators.ArithmeticOperator) { Operation = new Expressions.Operations.Arithmetic(); }
            else { Operation = new Expressions.Conditional(); }

            Operation.Operator = Operator;
            return Operation;
        }

		/// <summary>
		/// Takes the first kind whose Identify matches, in this order, so earlier kinds win when
		/// several could match; a function, for example, is tried before Column.
		/// </summary>
		protected virtual Expression TryParseExpression()
        {
			Expression Expression;

			Expression = TryParse<StringLiteral>();
            if (Expression == null)
            {
                Expression = TryParse<NumberLiteral>();
                if (Expression == null)
                {
                    Expression = TryParse<BoolLiteral>();
                    if (Expression == null)
                    {
                        Expression = TryParse<NullExpression>();
                        if (Expression == null)
                        {
                            Expression = TryParse<Expressions.Queries.SelectQuery>();
                            if (Expression == null)
                            {
								Expression = TryParseFunction();
                                if (Expression == null)
                                {
                                    Expression = TryParse<Column>();
									if (Expression == null)
									{
										Expression = TryParse<Expressions.Array>();
										if (Expression == null)
										{
											Expression = TryParse<Bracket>();
										}
									}
                                }
                            }
                        }
                    }
                }
            }

            return Expression;
        }

		/// <summary>
		/// Returns null when none of these functions matches at the cursor.
		/// </summary>
		protected virtual Expressions.Functions.Function TryParseFunction()
		{
			Expressions.Functions.Function Function;
			Function = TryParse<Expressions.Functions.Sin>();
			if (Function == null)
			{
				Function = TryParse<Expressions.Functions.Log>();
				if (Function == null)
				{
					Function = TryParse<Expressions.Functions.Round>();
					if (Function == null)
					{
						Function = TryParse<Max>();
						if (Function == null)
						{
							Function = TryParse<Min>();
							if (Function == null)
							{
								Function = TryParse<Mean>();
							}
						}
					}
				}
			}

			return Function;
		}

		protected virtual Expressions.Operations.Operation TryParseOperation(Expression Left)
        {
            // Arithmetic is tried first, and Conditional only when the arithmetic form does not
            // identify.
            Expressions.Operations.Operation Operation = TryParse<Expressions.Operations.Arithmetic>(Left);
            if (Operation == null)
                Operation = TryParse<Expressions.Conditional>(Left);
            
            return Operation;
        }

        /// <summary>
        /// The first match wins, so GreaterThanEquals is tried before GreaterThan. GreaterThan
        /// already identifies a lone '&gt;' and would leave a following token unread.
        /// </summary>
        protected virtual Operators.Operator TryParseOperator()
        {
            Operators.Operator Operator = null;

            Operator = TryParse<Operators.ConditionalOperators.And>();
            if (Operator == null)
                Operator = TryParse<Operators.ConditionalOperators.Or>();

            if (Operator == null)
            {
                Operator = TryParse<Operators.RelationalOperators.In>();
                if (Operator == null)
                {
                    Operator = TryParse<Operators.RelationalOperators.Like>();
                    if (Operator == null)
                    {
                        Operator = TryParse<Operators.RelationalOperators.GreaterThanEquals>();
                        if (Operator == null)
                        {
                            Operator = TryParse<Operators.RelationalOperators.GreaterThan>();
                            if (Operator == null)
                            {
                                Operator = TryParse<Operators.RelationalOperators.LessThanEquals>();
                                if (Operator == null)
                                {
                                    Operator = TryParse<Operators.RelationalOperators.LessThan>();
                                    if (Operator == null)
                                    {
                                        Operator = TryParse<Operators.RelationalOperators.NotEquals>();
                                        if (Operator == null)
                                        {
                                            Operator = TryParse<Operators.RelationalOperators.Equals>();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (Operator == null)
            {
                Operator = TryParse<Operators.ArithmeticOperators.Divide>();
                if (Operator == null)
                {
                    Operator = TryParse<Operators.ArithmeticOperators.Minus>();
                    if (Operator == null)
                    {
                        Operator = TryParse<Operators.ArithmeticOperators.Multiply>();
                        if (Operator == null)
                        {
                            Operator = TryParse<Operators.ArithmeticOperators.Plus>();
                        }
                    }
                }
            }

            return Operator;
        }

        protected virtual Operators.OperatorModifiers.OperatorModifier TryParseOperatorModifier(bool IgnoreError = false)
        {
            // Not is the only modifier recognized.
            return TryParse<Operators.OperatorModifiers.Not>();
        }

        /// <summary>
        /// At end of input there is no token at the cursor, so the error is placed on the final
        /// token and null is returned.
        /// </summary>
        internal TextTokenizer.Token PeekToken(string Expected, int PeekOffset = 0)
        {
            var Token = PeekToken(PeekOffset);
            if (Token == null)
            {
                //  add an error pointing at the last token in the list
                Errors.Add(new ParserError(
                    GetUnexpectedErrorString(Expected, "End of file"),
                    Tokens[Tokens.Length - 1]
                ));
            }

            return Token;
        }

        internal TextTokenizer.Token PeekToken(int PeekOffset)
        {
            // This local Index shadows the property. The offset is relative to the cursor, and
            // reading past the end gives null rather than throwing.
            var Index = this.Index + PeekOffset;
            
            if (Index >= Tokens.Length) { return null; }
            return Tokens[Index];
        }

        internal TextTokenizer.Token PeekToken()
        {
            return PeekToken(0);
        }

        internal TextTokenizer.Token ReadToken(string Expected)
        {
            // Index moves on by one even when the token is null, after PeekToken(Expected) has
            // logged the end of input.
            var Token = PeekToken(Expected, 0);
            Index++;

            return Token;
        }

        /// <summary>
        /// Consumes the token only on a match. Otherwise the cursor stays where it is, and an error
        /// names what was found, or 'EOF'.
        /// </summary>
        internal TextTokenizer.Token ReadIdentifier(string Identifier)
        {
            var Token = PeekIdentifier(Identifier );
            if (Token != null) { Index++; }
            else
            {
                var Found = PeekToken(0);
                Errors.Add(new ParserError(
                    GetUnexpectedErrorString(Identifier, Found == null ? "EOF" : Found.Value),
                    Found
                ));
            }

            return Token;
        }

        internal TextTokenizer.Token PeekIdentifier(string Identifier)
        {
            // Even this look-ahead records an error at end of input, through PeekToken(Expected).
            var Token = PeekToken(Identifier, 0);
            if (Token == null) { return null; }
            // Compares in upper case, so 'select' matches 'SELECT'.
            if (!Token.Value.ToUpper().Equals(Identifier.ToUpper())) { return null; }

            return Token;
        }

        internal string GetUnexpectedErrorString(string Expected, string Found)
        {
            // For example, Expected 'Expression' and Found 'EOF' give: Expected: 'Expression'.
            // Found 'EOF'.
            return string.Format("Expected: '{0}'.  Found '{1}'", Expected, Found);
        }
    }
}
