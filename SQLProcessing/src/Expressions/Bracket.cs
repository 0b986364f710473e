/*
 * Wraps one parenthesised expression, such as (a + 1), and passes validation, evaluation and
 * result type through to it. Parse expects '(' expression ')' and records mismatches in
 * Parser.Errors. Interpret evaluates the inner expression and copies its Value.
 */
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class Bracket : Expression
   {
      public Expression InnerExpression { get; set; }

      public Bracket()
      {

      }

      /// <summary>
      /// Builds a bracket around an expression already parsed, without reading tokens.
      /// </summary>
      public Bracket(Expression InnerExpression)
      {
         this.InnerExpression = InnerExpression;
      }

      public override void Parse(Parser Parser)
      {
         Token opening_bracket_token = Parser.ReadToken("(");
         if(!opening_bracket_token.Value.Equals("(")) Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("(", opening_bracket_token.Value)));

         InnerExpression = Parser.ParseExpression();

         opening_bracket_token = Parser.ReadToken(")");
         if (!opening_bracket_token.Value.Equals(")")) Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString(")", opening_bracket_token.Value)));
      }

      public override bool Identify(Parser Parser)
      {
         Token opening_bracket_token = Parser.PeekToken();
         if (opening_bracket_token == null) return false;

         // Any '(' matches, including input that Array.Identify also accepts.
         return opening_bracket_token.Value.Equals("(");
      }

      public override void Validate(Parser Parser)
      {
         InnerExpression.Validate(Parser);
      }

      public override void Interpret(Interpreting.Interpreter Interpreter)
      {
         InnerExpression.Interpret(Interpreter);
         Value = InnerExpression.Value;
      }

      public override Type GetResultType()
      {
         // Null before Parse or the constructor has set the inner expression.
         if (InnerExpression == null) return null;
         return InnerExpression.GetResultType();
      }

      public override string ToString()
      {
         return String.Format("({0})", InnerExpression);
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         // Yields the inner expression's parseables, not the bracket itself; an unset inner
         // expression yields nothing.
         if(InnerExpression != null)
         {
            foreach (Parseable inner_parseable in InnerExpression)
            {
               yield return inner_parseable;
            }
         }
      }
   }
}
