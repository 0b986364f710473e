using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Expressions.Functions.Aggregates
{
    /// <summary>
    /// Smallest value in a column, returned as a decimal.
    /// </summary>
    public class Min : AggregateFunction
    {
        private HashSet<FunctionOverload> _overloads;



        public Min()
        {
            _overloads = new HashSet<FunctionOverload>();
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the smallest number in the specified column", typeof(Column)));
            // Disabled overload reading the first column of the source.
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the smallest number in the only column of the specified source", false, typeof(DataSource)));
        }

        public override string Identifier
        {
            get
            {
                return "Min";
            }
        }

        public override HashSet<FunctionOverload> Overloads
        {
            get
            {
                return _overloads;
            }
        }

        private object Execute(object[] Parameters)
        {
            SQLDataColumn dc;
            if (Parameters[0] is SQLDataColumn)
            {
                dc = (SQLDataColumn)Parameters[0];
            }
            else
            {
                dc = ((SQLDataTable)Parameters[0]).DataColumns[0];
            }
            decimal[] dbls = new decimal[dc.Values.Length];
            for (int i = 0; i < dbls.Length; i++)
            {
                // Non-numeric values become 0, so a text entry can become the minimum.
                if (dc.Values[i] is int)
                {
                    dbls[i] = (int)dc.Values[i];
                }
                else if (dc.Values[i] is decimal)
                {
                    dbls[i] = (decimal)dc.Values[i];
                }
                else
                {
                    dbls[i] = 0;
                }
            }
            // Min throws InvalidOperationException on an empty column.
            return dbls.Min();
        }

        protected override ParserError Validate()
        {
            // Skipped when the parameter has no value yet.
            if (Parameters[0].Value == null)
            {
                return null;
            }
            SQLDataColumn dc;
            if (Parameters[0].Value is SQLDataColumn)
            {
                dc = (SQLDataColumn)Parameters[0].Value;
            }
            else
            {
                dc = ((SQLDataTable)Parameters[0].Value).DataColumns[0];
            }
            // The column must be declared as double.
            if (dc.Type != typeof(double))
            {
                return new ParserError("Cannot use 'Min' with a non-numeric column", Parameters[0].Tokens);
            }
            return null;
        }
    }
}
