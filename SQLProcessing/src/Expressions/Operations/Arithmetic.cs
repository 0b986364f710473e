/*
 * Treats an operation as arithmetic by looking ahead at the next operator without consuming it,
 * and works out its result type: plus gives a string when either side is a string, and every other
 * case gives a number.
 */
#region Using

using SQLProcessing.Operators;
using SQLProcessing.Operators.ArithmeticOperators;
using SQLProcessing.Parsing;
using System;

#endregion

namespace SQLProcessing.Expressions.Operations
{
    public class Arithmetic : Operation
    {
        public Arithmetic()
        {
        }

        public Arithmetic(Expression Left, Operator Operator, Expression Right)
            : base(Left, Operator, Right)
        {
        }

        public override bool Identify(Parser Parser, Expression Left)
        {
            var oi = Parser.Index;
            if (Parser.ParseOperatorModifier(true) == null)
                Parser.Index = oi;

            var ops = Parser.ParseOperator(true);
            Parser.Index = oi;
            return ops is ArithmeticOperator;
        }

        public override Type GetResultType()
        {
            if (Operator is Plus)
            {
                // A missing operand, or one whose type is unknown, makes the result type unknown
                // (null).
                if (Left != null && Right != null)
                {
                    var l = Left.GetResultType();
                    if (l == null) return null;
                    var r = Right.GetResultType();
                    if (r == null) return null;

                    // For example, a string plus a number gives String, while two numbers give
                    // double.
                    if (l == typeof(String) || r == typeof(String))
                        return typeof(String);

                    return typeof(double);
                }
                return null;
            }
            // Every other arithmetic operator is numeric, whatever its operands are.
            return typeof(double);
        }
    }
}
