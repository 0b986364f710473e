/*
 * Adds the library header fields of a SAS file to DataFile, and extends CopyTo so that a copied
 * file also gets these fields, with its own symbols array.
 */
using System;

namespace DataModel.Data.DataFiles
{
    /// <summary>
    /// A SAS file, with the fields of its library header.
    /// </summary>
    public class SASDataFile : DataFile
    {
        public SASDataFile()
        {
        }

        public SASDataFile(string Name) : base(Name, null)
        {
        }

        /// <summary>
        /// The two SAS symbols of the header.
        /// </summary>
        public string[] SasSymbols { get; set; }
        public string SasLib { get; set; }
        public string SasVersion { get; set; }
        public string OperatingSystem { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        protected override void CopyTo(DataFile File)
        {
            base.CopyTo(File);

            // The cast throws InvalidCastException unless File is a SASDataFile, so the target
            // must be of this type.
            SASDataFile copy = (SASDataFile)File;
            // Clone gives the copy its own array, so replacing an element in one file's SasSymbols
            // does not change the other; a null array stays null.
            copy.SasSymbols = SasSymbols == null ? null : (string[])SasSymbols.Clone();
            copy.SasLib = SasLib;
            copy.SasVersion = SasVersion;
            copy.OperatingSystem = OperatingSystem;
            copy.CreationDate = CreationDate;
            copy.ModifiedDate = ModifiedDate;
        }
    }
}
