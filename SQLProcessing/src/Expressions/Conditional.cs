/*
 * Treats an operation as conditional when the next operator is a conditional or relational one,
 * and gives its result the type Boolean.
 */
#region Using

using SQLProcessing.Expressions.Operations;
using SQLProcessing.Operators;
using SQLProcessing.Operators.ConditionalOperators;
using SQLProcessing.Operators.RelationalOperators;
using SQLProcessing.Parsing;
using System;

#endregion

namespace SQLProcessing.Expressions
{
    public class Conditional : Operation
    {
        public Conditional()
        {
        }

        public Conditional(Expression Left, Operator Operator, Expression Right)
            : base(Left, Operator, Right)
        {
        }

        public override bool Identify(Parser Parser, Expression Left)
        {
            // This is a lookahead only: the saved index is restored afterwards, so the caller can
            // parse the operator for real.
            var oi = Parser.Index;
            // An optional modifier may come before the operator, and the position is rewound when
            // none is found.
            if (Parser.ParseOperatorModifier(true) == null)
                Parser.Index = oi;

            var ops = Parser.ParseOperator(true);
            Parser.Index = oi;
            return ops is ConditionalOperator || ops is RelationalOperator;
        }

        public override Type GetResultType()
        {
            return typeof(Boolean);
        }
    }
}
