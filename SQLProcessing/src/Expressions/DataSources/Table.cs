/*
 * Resolves a data source name to a table by exact, case-sensitive name match. Parse already stores
 * the table found in Parser.Datasets as Value, which SelectQuery.Validate reads. Validate records
 * an error for an unknown name; Interpret looks the name up again in Interpreter.Datasets and
 * throws when it is missing.
 */
using SQLProcessing.Exceptions;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Linq;

namespace SQLProcessing.Expressions.DataSources
{
   public class Table : DataSource
   {
      public override void Parse(Parser Parser)
      {
         base.Parse(Parser);
         if(Identifier != null) Value = Parser.Datasets.FirstOrDefault(d => d.Name.Equals(this.Identifier));
      }

      public override void Validate(Parser Parser)
      {
         SQLDataTable table = null;
         if (Parser.Datasets != null) table = Parser.Datasets.FirstOrDefault(d => d.Name.Equals(this.Identifier));

         if(table == null) Parser.Errors.Add(new ParserError(String.Format("Data source with name '{0}' could not be found", Identifier), this.Tokens));
      }

      public override void Interpret(Interpreter Interpreter)
      {
         Value = Interpreter.Datasets.FirstOrDefault(d => d.Name.Equals(this.Identifier));
         if(Value == null) throw new InterpreterException(String.Format("Data source with name '{0}' could not be found", Identifier));
      }

      public override Type GetResultType()
      {
         return typeof(DataSource);
      }
   }
}
