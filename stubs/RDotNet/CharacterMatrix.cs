// Stands in for R.NET's RDotNet.CharacterMatrix and RDotNet.RawMatrix (R.NET is not served here and R cannot
// run here). No R value exists, so every member throws.
using System;

namespace RDotNet
{
    /// <summary>
    /// An R character matrix. The data model names this type in the reader signatures of DataFileIO.
    /// </summary>
    public class CharacterMatrix
    {
        private CharacterMatrix()
        {
        }

        public int RowCount
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public int ColumnCount
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public string this[int rowIndex, int columnIndex]
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }
    }

    /// <summary>
    /// An R raw (byte) matrix.
    /// </summary>
    public class RawMatrix
    {
        private RawMatrix()
        {
        }

        public int RowCount
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public int ColumnCount
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public byte this[int rowIndex, int columnIndex]
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }
    }
}
