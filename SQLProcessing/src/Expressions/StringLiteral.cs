/*
 * Takes a string token's text as its Value while parsing; Validate and Interpret have nothing to
 * do, and the result type is string.
 */
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class StringLiteral : ConstantExpression
   {
      public override void Parse(Parser Parser)
      {
         Value = Parser.ReadToken("String literal").Value;
      }

      public override bool Identify(Parser Parser)
      {
         Token first_token = Parser.PeekToken();
         if (first_token == null) return false;
         return first_token.Type == TokenType.String;
      }

      public override string ToString()
      {
         // Written back in double quotes, e.g. the text abc becomes "abc"; Expression.Equals
         // compares this form.
         return String.Format("\"{0}\"", Value);
      }

      public override void Validate(Parser Parser)
      {
         
      }

      public override void Interpret(Interpreter Interpreter)
      {
         
      }

      public override Type GetResultType()
      {
         return typeof(string);
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         yield return this;
      }
   }
}
