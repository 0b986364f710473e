/*
 * Base for aggregate functions; Function.Interpret checks for this type and passes Column
 * arguments through InterpretNonQuery instead of Interpret.
 */
using SQLProcessing.Expressions.DataSources;

namespace SQLProcessing.Expressions.Functions.Aggregates
{
    public abstract class AggregateFunction : Function
    {
        protected AggregateFunction()
        {

        }
    }
}
