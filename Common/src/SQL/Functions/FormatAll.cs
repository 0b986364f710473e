/*
 * Implements a SQL aggregate function, FormatAll, that takes one column argument and returns an
 * object array. If the column's Tag is a Variable with an applicable format, the array holds each
 * of the variable's values run through that format; otherwise the function yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Data.Formats;
using SQLProcessing;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Expressions.Functions.Aggregates;
using DataModel.Data.DataFiles.Variables;

namespace Common.SQL.Functions {
    public class FormatAll : AggregateFunction {

        private HashSet<FunctionOverload> _overloads;

        public override string Identifier {
            get {
                return "FormatAll";
            }
        }

        public override HashSet<FunctionOverload> Overloads {
            get {
                return _overloads;
            }
        }

        public FormatAll() {
            // A single overload is registered: one Column parameter and an Array result,
            // dispatched to Execute.
            this._overloads = new HashSet<FunctionOverload>() {
                new FunctionOverload(
                    typeof(SQLProcessing.Expressions.Array),
                    Execute,
                    new Type[]{
                        typeof(Column)
                    }
                )
            };
        }

        private object Execute(object[] Parameters) {
            SQLDataColumn Column = (SQLDataColumn)Parameters[0];

            Variable Variable = Column.Tag as Variable;

            // A missing Variable tag or a variable with no format gives null rather than throwing.
            if(Variable == null || Variable.ApplicableFormat == null) {
                return null;
            }

            // The output keeps the order of Variable.Values. The cast to object yields an object
            // array whatever type GetValue returns, and ToArray builds it immediately.
            return Variable.Values.Select(v => (object)Variable.ApplicableFormat.GetValue(v.Content)).ToArray();
        }
    }
}
