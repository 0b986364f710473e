// Stands in for R.NET's RDotNet.DataFrame (R.NET is not served here and R cannot run here). No R value
// exists, so every member throws.
using System;

namespace RDotNet
{
    /// <summary>
    /// An R data frame. The data model names this type in the reader signatures of DataFileIO.
    /// </summary>
    public class DataFrame
    {
        private DataFrame()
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

        public string[] RowNames
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public string[] ColumnNames
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        public string[] Names
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }

        /// <summary>
        /// The column at a 0-based index.
        /// </summary>
        public DynamicVector this[int columnIndex]
        {
            get { throw new NotSupportedException(REngine.NoR); }
        }
    }
}
