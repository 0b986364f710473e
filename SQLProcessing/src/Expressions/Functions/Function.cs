/*
 * Base for callable SQL functions written as Identifier(arg, ...). Identify checks the name plus a
 * following '(', and Parse collects comma-separated argument expressions. Validate and Interpret
 * pick an overload by matching the arguments' result types against the subclass's Overloads set.
 * Interpret evaluates each argument first, then calls the matched overload's delegate with the
 * argument values and stores what it returns in Value.
 */
using SQLProcessing.Expressions.Functions.Aggregates;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using TextTokenizer;

namespace SQLProcessing.Expressions.Functions
{
    public abstract class Function : Expression
    {
        public abstract string Identifier { get; }
        /// <summary>
        /// Null until Parse reaches its end; an empty array for a call with no arguments.
        /// </summary>
        public Expression[] Parameters { get; set; }
        public abstract HashSet<FunctionOverload> Overloads { get; }

        public override void Parse(Parser Parser)
        {
            Token t = Parser.ReadToken("(");
            if (t == null)
                return;

            t = Parser.PeekToken("Expression or ')'");
            if (t == null)
                return;
            else Parser.ReadToken("(");
            t = Parser.PeekToken("Expression or ')'");
            if (t == null)
                return;

            List<Expression> parameters = new List<Expression>();
            // An immediate ')' means an empty argument list; otherwise arguments are read until
            // the token after one is not a comma.
            if (!t.Value.Equals(")"))
            {
                while (true)
                {
                    parameters.Add(Parser.ParseExpression());
                    t = Parser.PeekToken("',' or ')'");
                    // End of input stops the loop, and the closing-parenthesis check below is then
                    // skipped.
                    if (t == null)
                        break;
                    if (!t.Value.Equals(","))
                        break;
                    Parser.ReadToken(",");
                }
                if (t != null)
                {
                    if (t.Value.Equals(")"))
                        Parser.ReadToken(")");
                    else
                        Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("',' or ')'", t.Value), t));
                }
            }
            else Parser.ReadToken(")");

            // Early returns above leave Parameters null, which GetResultType and ToString treat as
            // having no argument list.
            Parameters = parameters.ToArray();
        }

        public override void Validate(Parser Parser)
        {
            foreach (Expression parameter in Parameters)
            {
                parameter.Validate(Parser);
            }
            // A null result type means no overload matched the argument types; the
            // subclass-specific check is then skipped.
            if (GetResultType() == null)
            {
                Parser.Errors.Add(new ParserError(string.Format("The best overloaded function match for '{0}' has some invalid parameters", Identifier), Tokens));
                return;
            }

            // Subclass checks, such as the aggregates' numeric-column rule, run only after an
            // overload has matched.
            ParserError e = Validate();

            if (e != null)
                Parser.Errors.Add(e);
        }

        protected virtual ParserError Validate()
        {
            return null;
        }

        public override void Interpret(Interpreter Interpreter)
        {
            foreach (var item in Parameters)
            {
                // Aggregate functions get Column arguments through InterpretNonQuery rather than
                // Interpret; every other argument is interpreted normally.
                if(this is Aggregates.AggregateFunction && item is Column)
                {
                    ((Column)item).InterpretNonQuery(Interpreter);
                }
                else
                {
                    item.Interpret(Interpreter);
                }
            }

            // The overload is chosen again from the arguments' result types; here a mismatch
            // throws an InterpreterException instead of adding a parser error.
            FunctionOverload method = FindFunctionOverload(Parameters.Select(p => p.GetResultType()).ToArray());
            if (method == null)
                throw new Exceptions.InterpreterException(string.Format("The best overloaded function match for '{0}' has some invalid parameters", Identifier));

            Value = method.Method(Parameters.Select(p => p.Value).ToArray());
        }

        public override bool Identify(Parser Parser)
        {
            Token current = Parser.PeekIdentifier(Identifier);
            if (current == null)
                return false;
            // The token at offset 1, just after the identifier, must be '(' so that a bare name
            // without parentheses is not identified as a call.
            current = Parser.PeekToken(1);
            if (current == null)
                return false;
            return current.Value.Equals("(");
        }

        public FunctionOverload FindFunctionOverload(Type[] Types)
        {
            // A probe with no delegate; Equals compares only parameter types and lets null types
            // match anything, so [double] finds Sin's overload and [double, double] finds Log's
            // two-argument one.
            FunctionOverload fo = new FunctionOverload(null, null, Types);
            return Overloads.FirstOrDefault(f => f.Equals(fo));
        }

        public override Type GetResultType()
        {
            if (Parameters == null)
                return null;
            
            FunctionOverload fo = FindFunctionOverload(Parameters.Select(p => p.GetResultType()).ToArray());
            if (fo == null)
                return null;
            else return fo.ReturnType;
        }

        public override string ToString()
        {
            if (Parameters == null)
                return Identifier;
            // Renders e.g. Round(x, 2) by joining each parameter's ToString with ", ".
            return string.Format("{0}({1})", Identifier, string.Join(", ", (object[])Parameters));
        }

        public override IEnumerator<Parseable> GetEnumerator()
        {
            if (Parameters != null)
                foreach (Expression expr in Parameters)
                    foreach (Parseable par in expr)
                        yield return par;
        }
    }
}
