// Stands in for R.NET's RDotNet.REngine (R.NET is not served here and R cannot run here). No engine can be
// started: GetInstance throws, so no engine and no R value ever exists and the callers' own paths for a
// missing R run.
using System;

namespace RDotNet
{
    /// <summary>
    /// The R engine of the process.
    /// </summary>
    public class REngine
    {
        internal const string NoR = "R cannot be started: R.NET is replaced here by a stand-in without R.";

        private REngine()
        {
        }

        /// <summary>
        /// Starts R: always throws, R cannot run here.
        /// </summary>
        public static REngine GetInstance()
        {
            throw new NotSupportedException(NoR);
        }

        public SymbolicExpression Evaluate(string statement)
        {
            throw new NotSupportedException(NoR);
        }

        public SymbolicExpression GetSymbol(string name)
        {
            throw new NotSupportedException(NoR);
        }
    }
}
