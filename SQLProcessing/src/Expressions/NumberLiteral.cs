/*
 * Parses a number, with an optional separate sign token, into a double Value while parsing;
 * Validate and Interpret do nothing. ToString writes the number back in a form that reads as the
 * same double.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class NumberLiteral : ConstantExpression
   {
      public override void Parse(Parsing.Parser Parser)
      {
         Token number_token = Parser.ReadToken("Number literal");
         string text_value = number_token.Value;

         // A sign arrives as its own token and is joined to the next one, so '-' then '5' becomes
         // "-5" and parses to -5.
         if (number_token.Value.Equals("-") || number_token.Value.Equals("+"))
         {
            number_token = Parser.ReadToken("Number literal");
            text_value += number_token.Value;
         }
         
         double double_value;
         // Parsed with the invariant culture's number format.
         if(!Double.TryParse(text_value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double_value))
         {
            Parser.Errors.Add(new Parsing.ParserError(Parser.GetUnexpectedErrorString("Number literal", text_value)));
            return;
         }

         Value = double_value;
      }

      public override bool Identify(Parsing.Parser Parser)
      {
         Token number_token = Parser.PeekToken();
         if (number_token == null) return false;
         // A bare sign is accepted here because Parse reads the digits that follow it.
         return number_token.Type == TokenType.Number || number_token.Value.Equals("-") || number_token.Value.Equals("+");
      }

      public override void Validate(Parsing.Parser Parser)
      {
        
      }

      public override void Interpret(Interpreting.Interpreter Interpreter)
      {
       
      }

      public override string ToString()
      {
         if (Value == null) return "Undefined";
         // "G17" writes enough digits to read back the same double, so equal numbers compare equal
         // through ToString; the invariant culture matches Parse.
         return ((double)Value).ToString("G17", CultureInfo.InvariantCulture);
      }

      public override Type GetResultType()
      {
         return typeof(double);
      }

      public override IEnumerator<Parsing.Parseable> GetEnumerator()
      {
         yield return this;
      }
   }
}
