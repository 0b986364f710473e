/*
 * Refers to a column by name, or '*' for all columns, and resolves it against whichever table is
 * on top of a dataset stack. Validate checks the name against Parser.DatasetStack. Interpret
 * resolves it on Interpreter.DatasetStack and, while a query is on Interpreter.RunningQueries,
 * reads the cell at that query's CurrentRow. Without a running query, Value is the whole column.
 */
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using TextTokenizer;

namespace SQLProcessing.Expressions
{
   public class Column : Expression
   {
      public string Identifier { get; set; }
      /// <summary>
      /// Column found while interpreting; ValidatedDataColumn holds the one found while validating.
      /// </summary>
      public SQLDataColumn DataColumn { get; set; }
      public SQLDataColumn ValidatedDataColumn { get; set; }
      /// <summary>
      /// Table that DataColumn was taken from, used to notice when another table is on the stack.
      /// </summary>
      private SQLDataTable _dataTable;

      

      public override void Parse(Parser Parser)
      {
         Identifier = Parser.ReadToken("Column identifier").Value;
      }

      public override bool Identify(Parser Parser)
      {
         Token first_token = Parser.PeekToken();
         if (first_token == null) return false;

         return first_token.Type == TokenType.Text || first_token.Value.Equals("*");
      }

      public override void Validate(Parser Parser)
      {
         // '*' names no single column, so there is nothing to look up.
         if (Identifier.Equals("*")) return;
         if(Parser.DatasetStack.Count == 0 || Parser.DatasetStack.Peek() == null)
         {
            Parser.Errors.Add(new ParserError(String.Format("Unable to find data source of '{0}' in the current context", Identifier), this.Tokens));
            return;
         }

         SQLDataTable dataset = Parser.DatasetStack.Peek();

         // Names match ignoring case, so id finds a column named ID.
         ValidatedDataColumn = dataset.DataColumns.FirstOrDefault(c => c.Name.ToUpper().Equals(this.Identifier.ToUpper()));
         if(ValidatedDataColumn == null) Parser.Errors.Add(new ParserError(String.Format("Column with name '{0}' could not be found", Identifier), this.Tokens));
      }

      public override void Interpret(Interpreter Interpreter)
      {
         if (Identifier.Equals("*")) return;
         // The column is resolved again whenever another table is on top of the stack; calls on
         // the same table reuse DataColumn.
         if (DataColumn == null || _dataTable != Interpreter.DatasetStack.Peek()) InterpretNonQuery(Interpreter);
         if(Interpreter.RunningQueries.Count == 0) return;

         Query query = Interpreter.RunningQueries.Peek();

         // A row index past this column's end, as with columns of unequal length, gives null
         // instead of throwing.
         if(query.CurrentRow >= DataColumn.Values.Length)
         {
            Value = null;
            return;
         }

         Value = DataColumn.Values[query.CurrentRow];
         Value = Interpreter.PreProcessValue(Value);
      }

      public void InterpretNonQuery(Interpreter Interpreter)
      {
         if (Identifier.Equals("*")) return;

         SQLDataTable dataset = _dataTable = Interpreter.DatasetStack.Peek();
         // First throws if no column on the top table has this name, ignoring case.
         DataColumn = dataset.DataColumns.First(v => v.Name.ToUpper().Equals(this.Identifier.ToUpper()));

         Value = DataColumn;
      }

      public override Type GetResultType()
      {
         if (Value == null) return null;
         // After InterpretNonQuery the Value is a column object, reported as typeof(Column);
         // before interpretation the type is null.
         if (Value is SQLDataColumn) return typeof(Column);
         return Value.GetType();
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
