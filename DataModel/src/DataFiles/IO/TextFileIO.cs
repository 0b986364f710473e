using System.IO;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// Reads delimited .txt files, tab-delimited unless told otherwise, as <see cref="CSVFileIO"/>
    /// reads them; it writes none.
    /// </summary>
    public class TextFileIO : CSVFileIO
    {
        public TextFileIO()
        {
            Name = "Text";
            SupportedInputFiles = new[] { ".txt" };
            SupportedOutputFiles = new string[0];
            Delimiter = '\t';
        }

        /// <summary>
        /// Always reads the whole file: the rest of a partial read is fetched only for CSV files.
        /// </summary>
        public override DataFile ReadDataFile(Stream Stream, bool LoadPartial)
        {
            return base.ReadDataFile(Stream, false);
        }
    }
}
