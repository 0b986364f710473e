/*
 * Keeps the descriptor fields of a variable read from a SAS file: name hash, number, value length,
 * label, output and input format parts, justification, fill, position and the rest of the record
 * as text. GetFullFormatString and GetFullInformatString build a format string from a name, a
 * width and a decimals part through one shared helper. CopyTo copies every field, and Write and
 * Read store them after the base variable's fields in one fixed order.
 */
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// A variable read from a SAS file, with the descriptor fields of its NAMESTR record.
    /// </summary>
    public class SASVariable : Variable
    {
        /// <summary>
        /// Justification of a formatted value (NAMESTR nfj).
        /// </summary>
        public enum Justification
        {
            /// <summary>
            /// Write stores the value as a short and Read casts it back; the cast does not check
            /// the value, so a number other than 0 or 1 is kept as it was.
            /// </summary>
            Left = 0,
            Right = 1
        }

        /// <summary>
        /// Only Label has a backing field and raises PropertyChanged; the other descriptor
        /// properties raise no event when set.
        /// </summary>
        private string _label;

        public SASVariable()
        {
        }

        public SASVariable(string Name) : base(Name)
        {
        }

        public short NameHash { get; set; }
        public short Varnum { get; set; }

        /// <summary>
        /// Bytes of a value in a row of the file.
        /// </summary>
        public int Length { get; set; }

        public string Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        public string FormatName { get; set; }
        public int FormatFieldLength { get; set; }
        public int FormatNumberDecimals { get; set; }
        public Justification FormatJustification { get; set; }
        public string Fill { get; set; }
        public string InputFormatName { get; set; }
        public int InformatFieldLength { get; set; }
        public int InformatNumberDecimals { get; set; }

        /// <summary>
        /// Offset of the value within a row.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The rest of the NAMESTR record, kept as text.
        /// </summary>
        public string Rest { get; set; }

        /// <summary>
        /// The format as SAS writes it, e.g. "DATE9." or "8.2"; empty when there is none.
        /// </summary>
        public string GetFullFormatString()
        {
            return FullString(FormatName, FormatFieldLength, FormatNumberDecimals);
        }

        public string GetFullInformatString()
        {
            return FullString(InputFormatName, InformatFieldLength, InformatNumberDecimals);
        }

        private static string FullString(string Name, int FieldLength, int NumberDecimals)
        {
            // The result is empty only when all three parts are unset; a width alone still gives
            // text, so a null name with width 8 and decimals 2 gives "8.2".
            if (string.IsNullOrEmpty(Name) && FieldLength == 0 && NumberDecimals == 0)
            {
                return string.Empty;
            }

            // Zero or negative width and decimals are left out, but the dot is always written:
            // "DATE", 9, 0 gives "DATE9."; "COMMA", 10, 2 gives "COMMA10.2".
            return Name + (FieldLength > 0 ? FieldLength.ToString() : string.Empty) + "." +
                   (NumberDecimals > 0 ? NumberDecimals.ToString() : string.Empty);
        }

        protected override void CopyTo(Variable Variable)
        {
            base.CopyTo(Variable);

            SASVariable copy = (SASVariable)Variable;
            copy.NameHash = NameHash;
            copy.Varnum = Varnum;
            copy.Length = Length;
            // Setting the field directly copies the label without raising PropertyChanged on the
            // copy.
            copy._label = _label;
            copy.FormatName = FormatName;
            copy.FormatFieldLength = FormatFieldLength;
            copy.FormatNumberDecimals = FormatNumberDecimals;
            copy.FormatJustification = FormatJustification;
            copy.Fill = Fill;
            copy.InputFormatName = InputFormatName;
            copy.InformatFieldLength = InformatFieldLength;
            copy.InformatNumberDecimals = InformatNumberDecimals;
            copy.Position = Position;
            copy.Rest = Rest;
        }

        public override void Write(DataBinaryWriter Writer)
        {
            base.Write(Writer);
            // The order and widths here must match Read exactly: NameHash and Varnum as Int16, the
            // lengths, decimals and Position as Int32, justification as Int16, and the texts as
            // strings.
            Writer.Write(NameHash);
            Writer.Write(Varnum);
            Writer.Write(Length);
            Writer.Write(_label);
            Writer.Write(FormatName);
            Writer.Write(FormatFieldLength);
            Writer.Write(FormatNumberDecimals);
            Writer.Write((short)FormatJustification);
            Writer.Write(Fill);
            Writer.Write(InputFormatName);
            Writer.Write(InformatFieldLength);
            Writer.Write(InformatNumberDecimals);
            Writer.Write(Position);
            Writer.Write(Rest);
        }

        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);
            NameHash = Reader.ReadInt16();
            Varnum = Reader.ReadInt16();
            Length = Reader.ReadInt32();
            _label = Reader.ReadString();
            FormatName = Reader.ReadString();
            FormatFieldLength = Reader.ReadInt32();
            FormatNumberDecimals = Reader.ReadInt32();
            // The justification is read as Int16 because Write cast it to short, so the stream
            // stays aligned for the fields that follow.
            FormatJustification = (Justification)Reader.ReadInt16();
            Fill = Reader.ReadString();
            InputFormatName = Reader.ReadString();
            InformatFieldLength = Reader.ReadInt32();
            InformatNumberDecimals = Reader.ReadInt32();
            Position = Reader.ReadInt32();
            Rest = Reader.ReadString();
        }
    }
}
