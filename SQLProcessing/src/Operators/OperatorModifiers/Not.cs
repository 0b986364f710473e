/*
 * NOT modifier for the 'not' token: it inverts the bool produced by the operator it modifies, and
 * Validate accepts it only with In or Like, as in NOT IN and NOT LIKE, reporting any other pairing
 * as a parser error.
 */
using SQLProcessing.Parsing;
using SQLProcessing.Interpreting;
using SQLProcessing.Operators;
using SQLProcessing.Operators.RelationalOperators;
using SQLProcessing.Operators.OperatorModifiers;

namespace SQLProcessing.Operators.OperatorModifiers
{
	public class Not : OperatorModifier
	{

		private string[] _identifiers = new string[] {"not"};
		protected override string[] Identifiers
		{
			get { return _identifiers; }
		}

		public override object Apply(object Value, Operator Operator)
		{
			return !((bool)Value);
		}

		public override void Validate(Parser Parser, Operator Operator)
		{
			if(!(Operator is In) && !(Operator is Like))
			{
				ParserError err = new ParserError(
					string.Format("Operator modifier '{0}' cannot be applied to operator '{1}'", Identifier, Operator.Identifier),Tokens);
				Parser.Errors.Add(err);
			}
		}
	}
}
