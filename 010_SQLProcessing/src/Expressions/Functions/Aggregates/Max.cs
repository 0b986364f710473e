using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Expressions.Functions.Aggregates
{
    /// <summary>
    /// Largest value in a column, returned as a decimal.
    /// </summary>
    public class Max : AggregateFunction
    {
        private HashSet<FunctionOverload> _overloads;



        public Max()
        {
            _overloads = new HashSet<FunctionOverload>();
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the larger number in the specified column", typeof(Column)));
            // The data-source overload is created disabled; its first column is used.
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the larger number in the only column of the specified data source", false, typeof(DataSource)));
        }

        public override string Identifier
        {
            get
            {
                return "Max";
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
                // Ints and decimals are widened to decimal; any other value, including null,
                // counts as 0.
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
            // Max throws InvalidOperationException on an empty column.
            return dbls.Max();
        }

        protected override ParserError Validate()
        {
            // No value is available yet during parsing, so the check is skipped.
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
            // Only columns whose declared type is double pass.
            if (dc.Type != typeof(double))
            {
                return new ParserError("Cannot use 'Max' with a non-numeric column", Parameters[0].Tokens);
            }
            return null;
        }
    }
}
