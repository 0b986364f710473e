/*
 * Aggregate returning the arithmetic mean of a column's numeric values, rounded to two decimals,
 * from a column passed directly or the sole column of a data source. Both overloads share Execute,
 * which unwraps the argument to a SQLDataColumn. Validate rejects a column whose declared type is
 * not double and skips the check while the parameter has no value.
 */
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Expressions.Functions.Aggregates
{
    public class Mean : AggregateFunction
    {
        /// <summary>
        /// Built once in the constructor and returned by every access to Overloads.
        /// </summary>
        private HashSet<FunctionOverload> _overloads;



        public Mean()
        {
            _overloads = new HashSet<FunctionOverload>();
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the mean of the values of the specified column", typeof(Column)));
            // The false argument creates this overload disabled; FindFunctionOverload in Function
            // matches on parameter types only and ignores IsEnabled.
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the mean of the values of the only column in the specified source", false, typeof(DataSource)));
        }

        public override string Identifier
        {
            get
            {
                return "Mean";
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
            // A column arrives directly; any other argument is cast to a table and its first
            // column is used.
            if (Parameters[0] is SQLDataColumn)
            {
                dc = (SQLDataColumn)Parameters[0];
            }
            else
            {
                dc = ((SQLDataTable)Parameters[0]).DataColumns[0];
            }
            // Every numeric value is read as a double; null, non-numbers and the missing marker
            // double.NegativeInfinity are left out, and an empty set gives null.
            double[] dbls = dc.Values.Where(v => v is int || v is long || v is float || v is double || v is decimal)
                .Select(v => Convert.ToDouble(v)).Where(v => !double.IsNegativeInfinity(v)).ToArray();
            // Values 1, 2 and 2 average 1.666..., returned as 1.67; Math.Round rounds exact
            // midpoints to even by default, and an empty set yields null instead of Average
            // throwing.
            return dbls.Length == 0 ? (object)null : Math.Round(dbls.Average(), 2);
        }

        protected override ParserError Validate()
        {
            // With no value yet the numeric check is skipped and no error is reported.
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
            // Only the declared column type is checked here; individual non-numeric values are
            // filtered out later by Execute.
            if (dc.Type != typeof(double))
            {
                return new ParserError("Cannot use 'Mean' with a non-numeric column", Parameters[0].Tokens);
            }
            return null;
        }
    }
}
