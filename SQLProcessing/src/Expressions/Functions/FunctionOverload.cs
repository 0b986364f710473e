/*
 * Describes one signature of a function: parameter types, the delegate that runs it, its return
 * type, a description and an enabled flag. Equality and hashing consider only the parameter types,
 * so a HashSet keeps one entry per signature, and Function finds an overload by building a probe
 * from the argument types and comparing with Equals.
 */
using System;

namespace SQLProcessing.Expressions.Functions
{
    public class FunctionOverload
    {
        public Type[] Parameters { get; protected set; }
        public Func<object[], object> Method { get; protected set; }
        public Type ReturnType { get; protected set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Signature-only form used as a lookup probe: return type void, no delegate, and enabled
        /// by default through the chained constructors.
        /// </summary>
        public FunctionOverload(params Type[] Parameters) : this(typeof(void), null, Parameters)
        {
        }

        public FunctionOverload(Type ReturnType, Func<object[], object> Method, params Type[] Parameters) : this(ReturnType, Method, null, Parameters)
        {
            
        }

        public FunctionOverload(Type ReturnType, Func<object[], object> Method, string Description, params Type[] Parameters) : this(ReturnType, Method, Description, true, Parameters)
        {

        }

        public FunctionOverload(Type ReturnType, Func<object[], object> Method, string Description, bool IsEnabled, params Type[] Parameters)
        {
            this.Parameters = Parameters;
            this.Method = Method;
            this.ReturnType = ReturnType;
            this.Description = Description;
            this.IsEnabled = IsEnabled;
        }

        public override bool Equals(object obj)
        {
            FunctionOverload other = obj as FunctionOverload;
            if (other == null)
                return false;
            // Counts must match first; then a null type on either side matches anything, so [null,
            // double] equals [double, double].
            if (other.Parameters.Length != Parameters.Length)
                return false;
            for (int i = 0; i < Parameters.Length; i++)
            {
                if (Parameters[i] != null && other.Parameters[i] != null)
                    if (!Parameters[i].Equals(other.Parameters[i]))
                        return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Starts from the parameter count and, for each type, multiplies by 314159 and adds
            // that type's hash, letting int overflow wrap; for one type with hash h the result is
            // 314159 + h.
            int result = Parameters.Length;
            for (int i = 0; i < Parameters.Length; i++)
                result = result * 314159 + Parameters[i].GetHashCode();
            return result;
        }
    }
}
