/*
 * Parses and evaluates SELECT expressions with an optional FROM clause, producing a new
 * SQLDataTable as Value. Validate and Interpret push the source table onto the parser's or
 * interpreter's dataset stack so Column expressions resolve against it, and pop it afterwards.
 * During row-by-row evaluation the query sits on Interpreter.RunningQueries, and its CurrentRow
 * tells each Column which cell to read. WHERE either filters the finished result rows or, when
 * every expression is an aggregate, filters the source rows before the aggregates run.
 */
using SQLProcessing.Clauses;
using SQLProcessing.Expressions.Functions.Aggregates;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using TextTokenizer;

namespace SQLProcessing.Expressions.Queries
{
   public class SelectQuery : Query
   {
      public ExpressionsList Expressions { get; set; }
      public From From { get; set; }

      public override void Parse(Parser Parser)
      {
         Parser.ReadIdentifier("Select");
         Expressions = Parser.TryParse<ExpressionsList>();

         Token following_token = Parser.PeekToken("From clause or end of expression", 0);

         // A FROM clause is tried only when a token follows and it is not a terminal; when
         // From.Identify fails, From stays null.
         if (following_token != null && !Parser.Terminals.Contains(following_token.Value))
         {
            From from = new From();
            if(from.Identify(Parser))
            {
               from.Parse(Parser);
               this.From = from;
            }
         }
      }

      public override bool Identify(Parser Parser)
      {
         return (Parser.PeekIdentifier("Select") != null);
      }

      public override void Validate(Parser Parser)
      {
         if(From != null)
         {
            if(From.Table != null)
            {
               // Table.Parse already stored the looked-up table in Value; for an unknown name it
               // is null, and then nothing is pushed or popped.
               SQLDataTable dataset = ((SQLDataTable)From.Table.Value);
               if (dataset != null) Parser.DatasetStack.Push((SQLDataTable)From.Table.Value);

               From.Validate(Parser);
               if (Expressions != null) Expressions.Validate(Parser);

               if (dataset != null) Parser.DatasetStack.Pop();
            }
         }else if (Expressions != null) Expressions.Validate(Parser);
      }

      public override void Interpret(Interpreter Interpreter)
      {
         SQLDataTable result;

         if(From == null)
         {
            // Without FROM each expression is evaluated once and becomes a one-row column named
            // Result.
            result = new SQLDataTable("Result");

            Expressions.Interpret(Interpreter);
            for (int expression_index = 0; expression_index < Expressions.Count; expression_index++)
            {
               result.DataColumns.Add(new SQLDataColumn("Result", new object[] { Expressions[expression_index].Value }));
            }
         }
         else
         {
            From.Interpret(Interpreter);

            SQLDataTable dataset = (SQLDataTable)From.Table.Value;
            Interpreter.DatasetStack.Push(dataset);

            result = new SQLDataTable(dataset.Name);

            Column identifier_column = Expressions[0] as Column;
            bool aggregates_only = Enumerable.Range(0, Expressions.Count).All(i => Expressions[i] is AggregateFunction);
            // When the first expression is '*', all source columns are copied and any further
            // expressions are not evaluated.
            if(identifier_column != null && identifier_column.Identifier.Equals("*"))
            {
               result.DataColumns.AddRange(dataset.DataColumns.Select(c => c.Copy()));
            }
            else
            {
               // The longest source column sets the row count, e.g. columns of 3 and 5 values give
               // 5 rows.
               int amount_rows = dataset.DataColumns.Max(c => c.Values.Length);

               if (aggregates_only)
               {
                  // WHERE then picks the source rows first, and the aggregates read the kept rows
                  // from a table that takes the source's place on the stack.
                  if (From.Where != null)
                  {
                     Interpreter.RunningQueries.Push(this);
                     bool[] kept = new bool[amount_rows];
                     for (CurrentRow = 0; CurrentRow < amount_rows; CurrentRow++)
                     {
                        From.Where.Interpret(Interpreter);
                        // The WHERE expression must produce a bool; each source row gets one flag.
                        kept[CurrentRow] = (bool)From.Where.Expression.Value;
                     }
                     Interpreter.RunningQueries.Pop();
                     SQLDataTable kept_rows = new SQLDataTable(dataset.Name);
                     // Each column keeps only the flagged values, so 4 rows flagged true, true,
                     // false, true leave 3; name, tag, type and label carry over.
                     kept_rows.DataColumns.AddRange(dataset.DataColumns.Select(c => new SQLDataColumn(c.Name, c.Values.Where((v, i) => kept[i]).ToArray(), c.Tag) { Type = c.Type, Label = c.Label }));
                     Interpreter.DatasetStack.Pop();
                     // The kept table takes the source's place on the stack, so Columns re-resolve
                     // against it and the final Pop removes it.
                     Interpreter.DatasetStack.Push(kept_rows);
                  }
                  // Aggregates produce one value each, so they are evaluated for a single row.
                  amount_rows = 1;
               }

               for (int expression_index = 0; expression_index < Expressions.Count; expression_index++)
               {
                  Column column = Expressions[expression_index] as Column;
                  if (column != null)
                  {
                     // A plain column is copied whole from the top table rather than read row by
                     // row.
                     column.InterpretNonQuery(Interpreter);
                     result.DataColumns.Add(column.DataColumn.Copy());
                  }else
                  {
                     SQLDataColumn data_column = new SQLDataColumn();
                     if(Expressions[expression_index] is Column)
                     {
                        data_column.Name = ((Column)Expressions[expression_index]).Identifier;
                     }
                     else
                     {
                        data_column.Name = "<unnamed>";
                     }
                     data_column.Values = new object[amount_rows];
                     result.DataColumns.Add(data_column);

                     // Pushing the query lets Column expressions inside read the cell at
                     // CurrentRow.
                     Interpreter.RunningQueries.Push(this);
                     for (CurrentRow = 0; CurrentRow < amount_rows; CurrentRow++)
                     {
                        Expressions[expression_index].Interpret(Interpreter);
                        data_column.Values[CurrentRow] = Expressions[expression_index].Value;
                     }
                     Interpreter.RunningQueries.Pop();
                  }
               }
            }

            if(From.Where != null && !aggregates_only)
            {
               Interpreter.RunningQueries.Push(this);
               // Result rows line up with source rows by index, so the WHERE flag for row i
               // filters result row i; with 3 rows flagged true, false, true, each column keeps
               // rows 0 and 2.
               int row_amount = result.DataColumns.Max(v => v.Values.Length);
               bool[] results = new bool[row_amount];
               for (CurrentRow = 0; CurrentRow < row_amount; CurrentRow++)
               {
                  From.Where.Interpret(Interpreter);
                  results[CurrentRow] = (bool)From.Where.Expression.Value;
               }

               foreach (SQLDataColumn column in result.DataColumns)
               {
                  column.Values = column.Values.Where((v, i) => results[i]).ToArray();
               }
               Interpreter.RunningQueries.Pop();
            }

            

            // Removes the table on top, which is the kept-rows table when it replaced the source.
            Interpreter.DatasetStack.Pop();
         }

         Value = result;
      }

      public override Type GetResultType()
      {
         return typeof(DataSources.DataSource);
      }

      public override string ToString()
      {
         // Without a FROM clause the text is Undefined.
         if (Expressions == null || From == null) return "Undefined";
         return String.Format("SELECT {0} {1}", Expressions, From);
      }

      public override IEnumerator<Parseable> GetEnumerator()
      {
         // Yields the expression list's parseables, then those of the FROM clause.
         if(Expressions != null)
         {
            foreach(Parseable expressions_element in Expressions)
            {
               yield return expressions_element;
            }
         }

         if(From != null)
         {
            foreach (Parseable from_element in From)
            {
               yield return from_element;
            }
         }
      }
   }
}
