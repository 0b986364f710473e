/*
 * Log function offering the natural logarithm of one number, or the logarithm in a given base with
 * two arguments; both overloads share Execute, which branches on the argument count.
 */
using SQLProcessing.Expressions.Functions;
using System;
using System.Collections.Generic;

namespace SQLProcessing.Expressions.Functions
{
    public class Log : Function
    {
        public Log()
        {

        }

        public override string Identifier
        {
            get
            {
                return "Log" ;
                    
            }
        }

        public override HashSet<FunctionOverload> Overloads
        {
            get
            {
                // A new set is built on every access to Overloads; the two entries differ in
                // parameter count, so the HashSet keeps both.
                HashSet<FunctionOverload> hfo = new HashSet<FunctionOverload>();
                hfo.Add(new FunctionOverload(typeof(double), Execute, "Gets the natural logarithm of a number", typeof(double)));
                hfo.Add(new FunctionOverload(typeof(double), Execute, "Gets the natural logarithm of a number in a specified base", typeof(double), typeof(double)));
                return hfo;
            }
        }

        private object Execute(object[] Parameters)
        {
            // Arguments must be boxed doubles, matching the overload's parameter types; unboxing
            // any other numeric type throws.
            double d0 = (double)Parameters[0];

            if (Parameters.Length == 2)
            {
                double d1 = (double)Parameters[1];


                // Second argument is the base: Log(8, 2) gives 3.
                return Math.Log(d0, d1);
            }
            else
            {
                return Math.Log(d0);
            }
        }
    }
}
