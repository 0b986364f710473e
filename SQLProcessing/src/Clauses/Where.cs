/*
 * Represents a WHERE clause: the keyword followed by one expression parsed by the parser.
 * Validation requires that expression's result type to be boolean.
 */
using SQLProcessing.Expressions;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;

namespace SQLProcessing.Clauses
{
    public class Where : Clause
    {
        public Expression Expression { get; set; }

        public override void Parse(Parser Parser)
        {
            Parser.ReadIdentifier("Where");
            Expression = Parser.ParseExpression();
        }

        public override bool Identify(Parser Parser)
        {
            return Parser.PeekIdentifier("Where") != null;
        }

        public override void Validate(Parser Parser)
        {
            // A failed parse can leave Expression null; validation then adds nothing.
            if (Expression == null)
                return;

            Expression.Validate(Parser);

            //the result should be boolean
            Type result = Expression.GetResultType();
            // A null result type is not reported here; only a known non-boolean type adds an
            // error, e.g. a double-valued function such as Max(x) gives an error naming the class
            // Max.
            if (result != null && result != typeof(bool))
                Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("Boolean", Expression.GetType().Name)));
        }

        public override void Interpret(Interpreter Interpreter)
        {
            Expression.Interpret(Interpreter);
        }

        public override string ToString()
        {
            return string.Format("WHERE {0}", Expression);
        }

        public override IEnumerator<Parseable> GetEnumerator()
        {
            if (Expression != null)
                foreach (Parseable parseable in Expression)
                    yield return parseable;
        }
    }
}
