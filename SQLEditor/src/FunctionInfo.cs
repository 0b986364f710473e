using SQLProcessing.Expressions.Functions;
using System.Collections.Generic;
using System.Linq;

namespace SQLEditor
{
    /// <summary>
    /// One function overload the block editor offers: the function, which parameters it takes and
    /// what it does.
    /// </summary>
    public class FunctionInfo
    {
        public Function Function { get; private set; }
        public FunctionOverload Overload { get; private set; }

        public FunctionInfo(Function Function, FunctionOverload Overload)
        {
            this.Function = Function;
            this.Overload = Overload;
        }

        /// <summary>
        /// One entry per enabled overload; a disabled overload is not offered.
        /// </summary>
        public static IEnumerable<FunctionInfo> CreateAll(params Function[] functions)
        {
            return functions.SelectMany(f => f.Overloads.Where(o => o.IsEnabled).Select(o => new FunctionInfo(f, o))).ToArray();
        }
    }
}
