/*
 * Abstract base joining parsing, through Parseable, with interpretation; every concrete clause
 * must supply Interpret.
 */
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;

namespace SQLProcessing.Clauses
{
    public abstract class Clause : Parseable, IInterpretable
    {
        public abstract void Interpret(Interpreter Interpreter);

        protected Clause() : base()
        {

        }
    }
}
