/*
 * Parses, checks and evaluates a parenthesised, comma-separated list of constant expressions such
 * as (1, 'a', 3). Identify only peeks at tokens, to tell such a list from a plain bracketed
 * expression. Parse then consumes the tokens and records problems in Parser.Errors instead of
 * throwing. Validate and Interpret walk the parsed elements in order, and Interpret gathers their
 * values into an object array stored as Value.
 */
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class Array : Expression
   {
      /// <summary>
      /// Elements in source order; null until Parse runs, which ToString and the enumerator check
      /// for.
      /// </summary>
      public Expression[] InnerExpressions { get; set; }

      public override void Parse(Parser Parser)
      {
         Token opening_bracket_token = Parser.ReadToken("(");
         if(!opening_bracket_token.Value.Equals("(")) Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("(", opening_bracket_token.Value)));

         List<Expression> inner_expressions = new List<Expression>();

         // Each pass reads one element and, if a comma follows, consumes it. The loop ends on a
         // missing element, a non-constant element, a token other than a comma, or a ')' right
         // after a comma, as in (1,).
         do
         {
            Expression expression = Parser.ParseExpression();
            if (expression == null) break;

            // Elements must have a constant result type; the first one that does not gets an error
            // recorded and ends the list.
            if(!ConstantExpression.ResultTypeIsConstant(expression.GetResultType()))
            {
               Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("String, numeric or bool literal, column identifier or null", expression.Tokens[0].Value), expression.Tokens));
               break;
            }

            inner_expressions.Add(expression);

            if (!Parser.PeekToken("',' or ')'").Value.Equals(",")) break;
            Parser.ReadToken(",");

         }
            while (!Parser.PeekToken("Expression or ')'").Value.Equals(")"));

         InnerExpressions = inner_expressions.ToArray();

         // The closing ')' is read whichever way the loop ended; any other token adds an error,
         // but parsing goes on.
         opening_bracket_token = Parser.ReadToken(")");
         if (!opening_bracket_token.Value.Equals(")")) Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString(")", opening_bracket_token.Value)));
      }

      public override bool Identify(Parser Parser)
      {
         // Needs three tokens ahead: '(', a first element and the token after it; nothing is
         // consumed.
         Token opening_bracket_token = Parser.PeekToken();
         if (opening_bracket_token == null) return false;

         Token first_expression_token = Parser.PeekToken(1);
         if (first_expression_token == null) return false;

         Token second_expression_token = Parser.PeekToken(2);
         if (second_expression_token == null) return false;

         if (!opening_bracket_token.Value.Equals("(")) return false;



         // A leading sign shifts the look-ahead by one, so for ( - 3 , 4 ) the first element is 3
         // at offset 2 and the comma is checked at offset 3.
         if(first_expression_token.Value.Equals("+") || first_expression_token.Value.Equals("-"))
         {
            first_expression_token = Parser.PeekToken(2);
            if (first_expression_token == null) return false;

            second_expression_token = Parser.PeekToken(3);
            if (second_expression_token == null) return false;
         }

         if (first_expression_token.Type != TokenType.String && first_expression_token.Type != TokenType.Number && first_expression_token.Type != TokenType.Text) return false;
         // A comma after the first element is what marks a list: (1, 2) is identified, (1) is not.
         if(!second_expression_token.Value.Equals(",")) return false;

         return true;
      }

      public override void Validate(Parser Parser)
      {
         foreach (Expression inner_expression in InnerExpressions) inner_expression.Validate(Parser);
      }

      public override Type GetResultType()
      {
         return typeof(object[]);
      }

      public override void Interpret(Interpreting.Interpreter Interpreter)
      {
         // Values keep the element order; each element is interpreted just before its Value is
         // read.
         object[] inner_values = new object[InnerExpressions.Length];
         for(int expression_index = 0; expression_index < InnerExpressions.Length; expression_index ++)
         {
            InnerExpressions[expression_index].Interpret(Interpreter);
            inner_values[expression_index] = InnerExpressions[expression_index].Value;
         }

         Value = inner_values;
      }

      public override string ToString()
      {
         if (InnerExpressions == null) return "Undefined";
         // Elements are joined with commas and no spaces, e.g. (1,2); Expression.Equals compares
         // this text.
         return String.Format("({0})", String.Join<Expression>(",", InnerExpressions));
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         if(InnerExpressions != null)
         {
            // Yields the elements' own parseables, flattened, and not the Array itself.
            foreach (Expression expression in InnerExpressions) foreach (Parseable inner_parseable in expression) yield return inner_parseable;
         }
      }
   }
}
