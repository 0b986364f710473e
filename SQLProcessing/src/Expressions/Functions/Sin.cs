/*
 * Sin function with one overload that takes a double angle in radians and returns its sine as a
 * double.
 */
using System;
using System.Collections.Generic;

namespace SQLProcessing.Expressions.Functions
{
    public class Sin : Function
    {
        public Sin()
        {
        }

        public override string Identifier
        {
            get
            {
                return "Sin";
            }
        }

        public override HashSet<FunctionOverload> Overloads
        {
            get
            {
                // A new single-entry set is built on every access to Overloads.
                HashSet<FunctionOverload> hfo = new HashSet<FunctionOverload>();
                hfo.Add(new FunctionOverload(typeof(double), Execute, "Returns the sine of the specified angle (Radians)", typeof(double)));
                return hfo;
            }
        }

        private object Execute(object[] Parameters)
        {            
            // Sin(0) gives 0; the argument must be a boxed double, as the overload's parameter
            // type requires.
            return Math.Sin((double)Parameters[0]);
        }
    }
}
