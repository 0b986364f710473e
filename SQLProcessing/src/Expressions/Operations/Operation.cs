/*
 * Base for binary expressions of the form Left, optional modifier, Operator, Right. Parse fills
 * whichever operand is still null, reading an optional operator modifier before the operator
 * itself. Interpret evaluates both operands, lets the operator combine them, and then lets the
 * modifier transform that result. Subclasses are recognised through the Identify overload that
 * receives an already parsed left operand.
 */
using SQLProcessing.Operators;
using SQLProcessing.Operators.OperatorModifiers;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using TextTokenizer;

namespace SQLProcessing.Expressions.Operations
{
    public abstract class Operation : Expression
    {
        public Expression Left { get; set; }
        public Expression Right { get; set; }
        public Operator Operator { get; set; }
        public OperatorModifier OperatorModifier { get; set; }
        
        public Operation()
        {
        }

        /// <summary>
        /// Lets a caller supply both operands up front; Parse then only reads the modifier and the
        /// operator.
        /// </summary>
        public Operation(Expression Left, Operator Operator, Expression Right)
        {
            this.Left = Left;
            this.Operator = Operator;
            this.Right = Right;
        }

        public override bool Identify(Parser Parser)
        {
            // The parameterless form always throws, because recognising an operation needs the
            // left operand already parsed.
            throw new InvalidOperationException("Cannot use Identify method on operation.  Use the overloaded method.");
        }

        public abstract bool Identify(Parser Parser, Expression Left);

        public override void Validate(Parser Parser)
        {
            // An operation missing either operand is skipped entirely, including the operator and
            // modifier checks.
            if (Left == null || Right == null)
                return;

            Left.Validate(Parser);
            Right.Validate(Parser);
            Operator.Validate(Parser, Left, Right);
            if (OperatorModifier != null)
                OperatorModifier.Validate(Parser, Operator);
        }

        public override void Interpret(Interpreter Interpreter)
        {
            Left.Interpret(Interpreter);
            Right.Interpret(Interpreter);
            Value = Operator.Apply(Interpreter, Left, Right);
            if (OperatorModifier != null)
                Value = OperatorModifier.Apply(Value, Operator);
        }

        public override void Parse(Parser Parser)
        {
            if (Left == null)
                Left = Parser.ParseExpression();
            OperatorModifier = Parser.ParseOperatorModifier(true);
            Operator = Parser.ParseOperator();
            if (Right == null)
                Right = Parser.ParseExpression();
        }

        public override string ToString()
        {
            // Produces e.g. "a + b", with the modifier and a space inserted before the operator
            // when one exists.
            return string.Format("{0} {1}{2} {3}", Left, (OperatorModifier != null ? OperatorModifier?.ToString() + " " : string.Empty), Operator, Right);
        }

        /// <summary>
        /// Flattens nested operations into operands, modifiers and operators in left-to-right
        /// order; for (a + b) * c it yields a, +, b, *, c, with non-operation operands yielded
        /// whole.
        /// </summary>
        public IEnumerable<object> GetElements()
        {
            if(Left is Operation)
            {
                foreach (var item in ((Operation)Left).GetElements())
                {
                    yield return item;
                }
            }
            else
            {
                yield return Left;
            }

            if (OperatorModifier != null)
                yield return OperatorModifier;

            yield return Operator;

            if (Right is Operation)
            {
                foreach (var item in ((Operation)Right).GetElements())
                {
                    yield return item;
                }
            }
            else
            {
                yield return Right;
            }
        }

        /// <summary>
        /// Unlike GetElements, this descends into every operand through its own enumerator and
        /// skips null operands, while the operator is yielded even when null.
        /// </summary>
        public override IEnumerator<Parseable> GetEnumerator()
        {
            if (Left != null)
                foreach (Parseable parseable in Left)
                    yield return parseable;

            if (OperatorModifier != null)
                yield return OperatorModifier;
            yield return Operator;

            if (Right != null)
                foreach (Parseable parseable in Right)
                    yield return parseable;
        }

        public static string GetTypeErrorMessage(Type Left, Operator Operator, Type Right)
        {
            // A null operator or operand type makes the formatting throw; the catch then returns a
            // generic message instead.
            try
            {
                return string.Format("Operator '{0}' cannot be applied to operands of type '{1}' and '{2}'", Operator.Identifier, Left.Name, Right.Name);
            }
            catch
            {
                return "Cannot apply operator to operands";
            }
        }
    }
}
