/*
 * Aggregate returning the largest numeric value of a column, passed either directly or as the sole
 * column of a data source. Both overloads share one Execute, which unwraps the argument to a
 * SQLDataColumn before scanning its values. Validate rejects a column whose declared type is not
 * double, and skips the check while the parameter has no value.
 */
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLProcessing.Expressions.Functions.Aggregates
{
    /// <summary>
    /// Largest value in a column, returned as a double.
    /// </summary>
    public class Max : AggregateFunction
    {
        /// <summary>
        /// Built once in the constructor and returned by every access, whereas Log, Round and Sin
        /// build a new set on each access.
        /// </summary>
        private HashSet<FunctionOverload> _overloads;



        public Max()
        {
            _overloads = new HashSet<FunctionOverload>();
            _overloads.Add(new FunctionOverload(typeof(double), Execute, "Gets the larger number in the specified column", typeof(Column)));
            // The false argument creates this overload disabled; Function's overload lookup
            // compares only parameter types and does not read IsEnabled.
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
            // At execution a column arrives directly; any other argument is cast to a table and
            // its first column is used.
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
            // For values 3, 7.5 and null the result is 7.5; with no numbers left it returns null
            // rather than calling Max on an empty array, which would throw.
            return dbls.Length == 0 ? (object)null : dbls.Max();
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
                // A data source argument is checked through its first column, the same one Execute
                // reads.
                dc = ((SQLDataTable)Parameters[0].Value).DataColumns[0];
            }
            if (dc.Type != typeof(double))
            {
                return new ParserError("Cannot use 'Max' with a non-numeric column", Parameters[0].Tokens);
            }
            return null;
        }
    }
}
