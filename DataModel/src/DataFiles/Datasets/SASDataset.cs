/*
 * Holds a SAS dataset's member-header fields on top of the base Dataset and carries them through
 * copying and binary persistence. CopyTo and Write each run the base step first and then handle
 * these fields. Read mirrors Write's order, so base data and header fields line up in the stream.
 * StreamPosition is kept only in memory: neither copying nor persistence touches it.
 */
using System;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataFiles.Datasets
{
    /// <summary>
    /// A dataset read from a SAS file, with the fields of its member header.
    /// </summary>
    public class SASDataset : Dataset
    {
        public string SasSymbol { get; set; }
        public string SasData { get; set; }
        public string SasVersion { get; set; }
        public string OperatingSystem { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Rows in the file, loaded or not.
        /// </summary>
        public int ObservationCount { get; set; }

        /// <summary>
        /// Stream position after the rows loaded so far, where a partial load of this dataset goes
        /// on.
        /// </summary>
        public long StreamPosition { get; set; }

        protected override void CopyTo(Dataset Dataset)
        {
            base.CopyTo(Dataset);

            // The cast throws if the target is not a SASDataset, so the target passed in must be
            // one.
            SASDataset copy = (SASDataset)Dataset;
            copy.SasSymbol = SasSymbol;
            copy.SasData = SasData;
            copy.SasVersion = SasVersion;
            copy.OperatingSystem = OperatingSystem;
            copy.Label = Label;
            copy.Type = Type;
            copy.CreationDate = CreationDate;
            copy.ModifiedDate = ModifiedDate;
            copy.ObservationCount = ObservationCount;
        }

        public override void Write(DataBinaryWriter Writer)
        {
            base.Write(Writer);
            Writer.Write(SasSymbol);
            Writer.Write(SasData);
            Writer.Write(SasVersion);
            Writer.Write(OperatingSystem);
            Writer.Write(Label);
            Writer.Write(Type);
            // ToBinary packs the ticks together with the DateTimeKind into one long, and Read
            // turns it back with FromBinary.
            Writer.Write(CreationDate.ToBinary());
            Writer.Write(ModifiedDate.ToBinary());
            Writer.Write(ObservationCount);
        }

        /// <summary>
        /// Fields are read in exactly the order Write writes them, so a new field must go in at the
        /// same place in both methods.
        /// </summary>
        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);
            SasSymbol = Reader.ReadString();
            SasData = Reader.ReadString();
            SasVersion = Reader.ReadString();
            OperatingSystem = Reader.ReadString();
            Label = Reader.ReadString();
            Type = Reader.ReadString();
            CreationDate = DateTime.FromBinary(Reader.ReadInt64());
            ModifiedDate = DateTime.FromBinary(Reader.ReadInt64());
            ObservationCount = Reader.ReadInt32();
        }
    }
}
