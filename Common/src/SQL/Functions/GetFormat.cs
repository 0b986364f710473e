/*
 * Implements a SQL aggregate function, GetFormat, that takes one column argument and returns the
 * DataFormat attached to it. The column's Tag is read as a Variable, and that variable's
 * applicable format object is returned as it is; null is returned when either is missing.
 */
using System;
using System.Collections.Generic;
using SQLProcessing;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Expressions.Functions.Aggregates;
using DataModel.Data.Formats;
using DataModel.Data.DataFiles.Variables;

namespace Common.SQL.Functions {
    public class GetFormat : AggregateFunction {

        private const string DESCRIPTION = "Gets the data format of a specified column";

        private HashSet<FunctionOverload> _overloads;

        public override string Identifier {
            get {
                return "GetFormat";
            }
        }

        public override HashSet<FunctionOverload> Overloads {
            get {
                return _overloads;
            }
        }

        public GetFormat() {
            // This overload passes the description text along with its DataFormat result type and
            // its single Column parameter.
            this._overloads = new HashSet<FunctionOverload>() {
                new FunctionOverload(
                    typeof(DataFormat),
                    Execute,
                    DESCRIPTION,
                    new Type[]{
                        typeof(Column)
                    }
                )
            };
        }

        private object Execute(object[] Parameters) {
            // The as cast gives null when Tag is not a Variable, so that case falls into the null
            // return below.
            Variable V = ((SQLDataColumn)Parameters[0]).Tag as Variable;

            if(V == null || V.ApplicableFormat == null) {
                return null;
            }

            return V.ApplicableFormat;
        }
    }
}
