/*
 * Round function: one argument rounds to the nearest whole number, and a second argument gives the
 * number of fractional digits. Both overloads share Execute, which branches on argument count.
 */
using System;
using System.Collections.Generic;

namespace SQLProcessing.Expressions.Functions
{
    public class Round : Function
    {
        public Round()
        {

        }

        public override string Identifier
        {
            get
            {
                return "Round";
            }
        }

        public override HashSet<FunctionOverload> Overloads
        {
            get
            {
                // A new set is built on every access; the entries differ in parameter count, so
                // both are kept.
                HashSet<FunctionOverload> hfo = new HashSet<FunctionOverload>();
                hfo.Add(new FunctionOverload(typeof(double), Execute, "Rounds a number to the nearest value", typeof(double)));
                hfo.Add(new FunctionOverload(typeof(double), Execute, "Rounds to a number of fractional digits", typeof(double), typeof(double)));
                return hfo;
            }
        }

        private object Execute(object[] Parameters)
        {
            double d0 = (double)Parameters[0];

            if (Parameters.Length == 2)
            {
                // The digit count arrives as a boxed double and is truncated, so Round(3.14159,
                // 2.9) uses 2 digits and returns 3.14.
                int d1 = (int)(double)Parameters[1];


                return Math.Round(d0, d1);
            }
            else
            {
                // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                return Math.Round(d0);
            }
        }
    }
}
