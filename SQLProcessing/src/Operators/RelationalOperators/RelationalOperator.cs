/*
 * Shared base for comparison operators; it adds no members.
 */
namespace SQLProcessing.Operators.RelationalOperators
{
	public abstract class RelationalOperator : Operator
	{
	}
}
