using System;
using System.IO;
using System.Linq;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// Base of the data file readers and writers. Each one lists the extensions it reads and
    /// writes, and overrides only the read and write forms it supports; the others throw
    /// <see cref="NotSupportedException"/>.
    /// </summary>
    public abstract class DataFileIO
    {
        /// <summary>
        /// The kind of file, e.g. "XPT", "CSV"; shown in file dialogs.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether one file can hold several datasets.
        /// </summary>
        public bool MultiSupport { get; set; }

        /// <summary>
        /// Extensions with their leading dot, e.g. ".xpt".
        /// </summary>
        public string[] SupportedInputFiles { get; set; }
        public string[] SupportedOutputFiles { get; set; }

        /// <summary>
        /// Read every row at once rather than the first rows first.
        /// </summary>
        public bool AllData { get; set; }
        public char Delimiter { get; set; }
        public bool HasHeader { get; set; }

        protected DataFileIO()
        {
            SupportedInputFiles = new string[0];
            SupportedOutputFiles = new string[0];
        }

        /// <summary>
        /// True when the extension is one of <see cref="SupportedInputFiles"/>, in any letter case.
        /// </summary>
        public virtual bool CanReadFile(string Extension)
        {
            return SupportedInputFiles.Contains(Extension, StringComparer.OrdinalIgnoreCase);
        }

        public virtual bool CanWriteDataFile(string Extension, DataFile File)
        {
            return SupportedOutputFiles.Contains(Extension, StringComparer.OrdinalIgnoreCase);
        }

        public virtual DataFile ReadDataFile(Stream Stream, bool LoadPartial)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadDataFile(Stream Stream, out long Position, bool LoadPartial = false)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadDataFile(Stream Stream, out Tuple<RDotNet.DataFrame, RDotNet.CharacterMatrix> Data, bool LoadPartial = false)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadRemainingDataFile(DataFile LoadedData, Stream Reader, long Position, out long NewPosition, string DatasetName, int LoadCount)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadRemainingDataFile(DataFile LoadedData, int FromIndex, int LoadCount)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadRemainingDataFile(DataFile LoadedData, System.Data.DataTable DataTable)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual DataFile ReadRemainingDataFile(DataFile LoadedData, string ObjectName, RDotNet.DataFrame DataFrame, RDotNet.CharacterMatrix Matrix, int FromIndex, int LoadCount)
        {
            throw new NotSupportedException(Name + " cannot read this way");
        }

        public virtual void WriteDataFile(DataFile File, Stream Stream)
        {
            throw new NotSupportedException(Name + " cannot write files");
        }
    }
}
