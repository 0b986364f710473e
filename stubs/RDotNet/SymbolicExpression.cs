// Stands in for R.NET's RDotNet.SymbolicExpression and the conversions R.NET offers on it. R cannot run here,
// so no R value exists and every member throws.
using System;

namespace RDotNet
{
    /// <summary>
    /// An R value.
    /// </summary>
    public class SymbolicExpression
    {
        private SymbolicExpression()
        {
        }

        public bool IsDataFrame()
        {
            throw new NotSupportedException(REngine.NoR);
        }

        public bool IsMatrix()
        {
            throw new NotSupportedException(REngine.NoR);
        }

        public CharacterVector AsCharacter()
        {
            throw new NotSupportedException(REngine.NoR);
        }

        public DataFrame AsDataFrame()
        {
            throw new NotSupportedException(REngine.NoR);
        }

        public CharacterMatrix AsCharacterMatrix()
        {
            throw new NotSupportedException(REngine.NoR);
        }

        public RawMatrix AsRawMatrix()
        {
            throw new NotSupportedException(REngine.NoR);
        }
    }
}
