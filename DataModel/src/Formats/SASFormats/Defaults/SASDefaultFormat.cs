/*
 * Adds a field width and a decimal count to a named SAS format and serializes them as two 16-bit
 * values after the base Name and UseCache, so Read must take them back in that same order.
 * Subclasses decide in Validate whether their settings are supported.
 */
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.Formats.SASFormats.Defaults
{
    public abstract class SASDefaultFormat : SASFormat
    {
        public short FieldLength { get; set; }
        public short NumberDecimals { get; set; }

        public SASDefaultFormat()
        {
        }

        public SASDefaultFormat(string Name, short FieldLength, short NumberDecimals) : base(Name)
        {
            this.FieldLength = FieldLength;
            this.NumberDecimals = NumberDecimals;
        }

        public abstract bool Validate();

        public override void Write(DataBinaryWriter Writer)
        {
            base.Write(Writer);
            Writer.Write(FieldLength);
            Writer.Write(NumberDecimals);
        }

        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);
            FieldLength = Reader.ReadInt16();
            NumberDecimals = Reader.ReadInt16();
        }
    }
}
