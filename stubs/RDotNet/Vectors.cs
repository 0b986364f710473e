// Stands in for R.NET's RDotNet.CharacterVector and RDotNet.DynamicVector. R cannot run here, so no R value
// exists and every member throws.
using System;

namespace RDotNet
{
    /// <summary>
    /// An R character vector.
    /// </summary>
    public class CharacterVector
    {
        private CharacterVector()
        {
        }

        public string[] ToArray()
        {
            throw new NotSupportedException(REngine.NoR);
        }
    }

    /// <summary>
    /// An R vector of any type: a column of a data frame.
    /// </summary>
    public class DynamicVector
    {
        private DynamicVector()
        {
        }

        public object this[int index]
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }
    }
}
