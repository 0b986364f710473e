using DataModel.Data.DataFiles.IO;
using Utilities;
using Utilities.Collections;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// One cell: its value, the row it was read at (kept through sorting and filtering), its
    /// comments and its colour. Two cells are equal when their values are.
    /// </summary>
    public class VariableContent
    {
        /// <summary>
        /// Transparent white, the colour of a cell nobody coloured.
        /// </summary>
        private const uint Transparent = 0x00FFFFFF;

        private uint _argb = Transparent;

        public object Content { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Null until a comment is made.
        /// </summary>
        public HashedObservableCollection<VariableComment> Comments { get; set; }

        /// <summary>
        /// The cell colour; it is kept as a plain ARGB value so the model runs without WPF.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get { return System.Windows.Media.Color.FromArgb((byte)(_argb >> 24), (byte)(_argb >> 16), (byte)(_argb >> 8), (byte)_argb); }
            set { _argb = (uint)value.A << 24 | (uint)value.R << 16 | (uint)value.G << 8 | value.B; }
        }

        /// <summary>
        /// A cell of the value; given a cell, a copy of it.
        /// </summary>
        public VariableContent(object Content)
        {
            VariableContent other = Content as VariableContent;
            if (other != null)
            {
                this.Content = other.Content;
                Index = other.Index;
                Comments = other.Comments;
                _argb = other._argb;
            }
            else
            {
                this.Content = Content;
            }
        }

        public VariableContent(object Content, int Index)
        {
            this.Content = Content;
            this.Index = Index;
        }

        public VariableContent(object Content, int Index, HashedObservableCollection<VariableComment> Comments, System.Windows.Media.Color Color)
            : this(Content, Index)
        {
            this.Comments = Comments;
            this.Color = Color;
        }

        /// <summary>
        /// The text of a value, never null; a missing value gives "NULL".
        /// </summary>
        public static string ToText(object Value)
        {
            return Value.ToText();
        }

        public override string ToString()
        {
            return ToText(Content);
        }

        public override bool Equals(object obj)
        {
            VariableContent other = obj as VariableContent;
            return other != null && Equals(Content, other.Content);
        }

        public override int GetHashCode()
        {
            return Content == null ? 0 : Content.GetHashCode();
        }

        /// <summary>
        /// A copy of the cell with its own list of the same comments.
        /// </summary>
        internal VariableContent Copy()
        {
            return new VariableContent(Content, Index)
            {
                Comments = Comments == null ? null : new HashedObservableCollection<VariableComment>(Comments),
                _argb = _argb
            };
        }

        internal void Write(DataBinaryWriter Writer)
        {
            Writer.WriteObject(Content);
            Writer.Write(Index);
            Writer.Write(_argb);
            VariableComment.WriteAll(Writer, Comments);
        }

        internal static VariableContent Read(DataBinaryReader Reader)
        {
            VariableContent content = new VariableContent(Reader.ReadObject(), Reader.ReadInt32());
            content._argb = Reader.ReadUInt32();
            content.Comments = VariableComment.ReadAll(Reader);
            return content;
        }
    }
}
