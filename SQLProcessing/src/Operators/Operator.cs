/*
 * Recognizes an operator word in the token stream and records how it was written. Subclasses list
 * the spellings they accept in Identifiers, and supply type checks and evaluation through the
 * three-argument Validate and Apply. Identify and Parse follow the same rule. The current token,
 * lowercased, must match a spelling. Failing that, it is joined with the next token's raw text,
 * without a space, and that combination must match; in that case both tokens are consumed.
 */
using SQLProcessing.Expressions;
using SQLProcessing.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Operators
{
    public abstract class Operator : Parseable
    {
        /// <summary>
        /// Spellings this operator accepts. The lowercased token is compared against them, so
        /// entries must be lowercase to match. Parser.GetOperatorPriority ranks the operator by the
        /// first entry.
        /// </summary>
        public abstract string[] Identifiers { get; }

        public string Identifier { get; set; }

        public override void Parse(Parser Parser)
        {
            var Token = Parser.ReadToken("Relational operator");
            var Identifier = Token.Value.ToLower();
            if (Identifiers.Contains(Identifier))
            {
                // Keeps the token's original case, so 'EQ' matches 'eq' but ToString gives back
                // 'EQ'.
                this.Identifier = Token.Value;
            }
            else
            {
                var NextToken = Parser.PeekToken(); 
                // NextToken is null at end of input, so CombinedIdentifier is null there too.
                var CombinedIdentifier = NextToken == null ? null : Identifier + NextToken.Value;
                if (NextToken != null && Identifiers.Contains(CombinedIdentifier))
                {
                    // Consumes the second half of a two-token operator. For example, if
                    // Identifiers held '>=' and the tokens were '>' then '=', Identifier becomes
                    // '>='.
                    Parser.ReadToken(NextToken.Value);
                    this.Identifier = CombinedIdentifier;
                }
                else
                {
                    // The first token has already been consumed, so parsing carries on after it
                    // with the error recorded.
                    var Error = new ParserError(
                        Parser.GetUnexpectedErrorString("Relational operator", Identifier),
                        Token
                    );

                    Parser.Errors.Add(Error);
                }
            }
        }

        public override bool Identify(Parser Parser)
        {
            var Token = Parser.PeekToken();
            if (Token == null) { return false; }
            var Identifier = Token.Value.ToLower();
            if (Identifiers.Contains(Identifier))
            {
                return true;
            }
            else
            {
                var NextToken = Parser.PeekToken(1);
                if (NextToken == null) { return false; }
                var CombinedIdentifier = Identifier + NextToken.Value;
                if (Identifiers.Contains(CombinedIdentifier))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// There is nothing to check on the operator alone; operand types are checked through the
        /// three-argument overload, which needs both sides.
        /// </summary>
        public override void Validate(Parser Parser)
        {
        }

		public abstract void Validate(Parser Parser, Expression Left, Expression Right);

		public abstract object Apply(Interpreting.Interpreter Interpreter, Expression Left, Expression Right);

        /// <summary>
        /// An operator is a leaf node, so it enumerates only itself.
        /// </summary>
        public override IEnumerator<Parseable> GetEnumerator()
        {
            yield return this;
        }

        public override string ToString()
        {
            return Identifier;
        }
    }
}
