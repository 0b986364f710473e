/*
 * Contract for anything that can be evaluated against an Interpreter; in this code every Clause
 * implements it.
 */
namespace SQLProcessing.Interpreting
{
    public interface IInterpretable
    {
        void Interpret(Interpreter Interpreter);
    }
}
