/*
 * Base for named data sources in a query: it is identified by a text token, keeps that token's
 * text as Identifier and enumerates only itself. Subclasses decide what the name refers to.
 */
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using TextTokenizer;

namespace SQLProcessing.Expressions.DataSources
{
   public abstract class DataSource : Expression
   {
      public string Identifier { get; set; }

      public override bool Identify(Parser Parser)
      {
         Token first_token = Parser.PeekToken();
         if (first_token == null) return false;

         return first_token.Type == TokenType.Text;
      }

      public override void Parse(Parser Parser)
      {
         Identifier = Parser.ReadToken("Data source identifier").Value;
      }

      public override string ToString()
      {
         return Identifier;
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         yield return this;
      }
   }
}
