/*
 * Holds one comment with its author, text and time, and writes or reads a collection of comments
 * as a count followed by each comment's three fields. WriteAll and ReadAll must stay in step,
 * since both cells and variables store their comments this way.
 */
using System;
using DataModel.Data.DataFiles.IO;
using Utilities.Collections;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// A user's comment on a cell or a variable.
    /// </summary>
    public class VariableComment
    {
        public string Username { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }

        public VariableComment(string Username, string Comment, DateTime Date)
        {
            this.Username = Username;
            this.Comment = Comment;
            this.Date = Date;
        }

        /// <summary>
        /// The count (-1 for null), then each comment.
        /// </summary>
        internal static void WriteAll(DataBinaryWriter Writer, HashedObservableCollection<VariableComment> Comments)
        {
            // A count of -1 marks a null collection, so ReadAll can give back null rather than an
            // empty one; an empty collection writes 0 and reads back empty.
            Writer.Write(Comments == null ? -1 : Comments.Count);
            if (Comments != null)
            {
                foreach (VariableComment comment in Comments)
                {
                    Writer.Write(comment.Username);
                    Writer.Write(comment.Comment);
                    // ToBinary keeps the DateTimeKind together with the ticks, and ReadAll turns
                    // it back with DateTime.FromBinary.
                    Writer.Write(comment.Date.ToBinary());
                }
            }
        }

        internal static HashedObservableCollection<VariableComment> ReadAll(DataBinaryReader Reader)
        {
            int count = Reader.ReadInt32();
            // Any negative count, not only -1, reads back as null.
            if (count < 0)
            {
                return null;
            }

            HashedObservableCollection<VariableComment> comments = new HashedObservableCollection<VariableComment>();
            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the first string read becomes Username
                // and the second Comment, matching the order in WriteAll.
                comments.Add(new VariableComment(Reader.ReadString(), Reader.ReadString(), DateTime.FromBinary(Reader.ReadInt64())));
            }
            return comments;
        }
    }
}
