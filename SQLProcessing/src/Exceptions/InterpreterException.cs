/*
 * Message-only exception thrown during interpretation, e.g. when no function overload matches the
 * argument types.
 */
using System;

namespace SQLProcessing.Exceptions
{
    public class InterpreterException : Exception
    {
        public InterpreterException(string Message) : base(Message)
        {

        }
    }
}
