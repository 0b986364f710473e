/*
 * Reads a true/false token into a bool Value while parsing, so Validate and Interpret have nothing
 * left to do. Identify only peeks; Parse consumes the token and records an error instead of a
 * value when the text is not a boolean.
 */
using SQLProcessing.Clauses;
using SQLProcessing.Exceptions;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class BoolLiteral : ConstantExpression
   {
      public override void Parse(Parser Parser)
      {
         Token value_token = Parser.ReadToken("Bool literal");

         bool parsed_value;
         // Boolean.TryParse accepts either word in any letter case, so TRUE gives true.
         if (!Boolean.TryParse(value_token.Value.ToLower(), out parsed_value))
         {
            Parser.Errors.Add(new ParserError(Parser.GetUnexpectedErrorString("Bool literal", value_token.Value)));
            return;
         }

         Value = parsed_value;
      }

      public override bool Identify(Parser Parser)
      {
         Token value_token = Parser.PeekToken();
         if (value_token == null) return false;

         bool value;
         return Boolean.TryParse(value_token.Value, out value);
      }

      public override void Validate(Parser Parser)
      {
      
      }

      public override void Interpret(Interpreter Interpreter)
      {
        
      }

      public override Type GetResultType()
      {
         return typeof(Boolean);
      }

      public override string ToString()
      {
         // Value is still null when Parse failed or has not run.
         if (Value == null) return "Undefined";
         return Value.ToString();
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         yield return this;
      }
   }
}
