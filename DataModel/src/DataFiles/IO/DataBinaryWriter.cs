using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// Writes the model: strings may be null, objects are written with a tag of their concrete
    /// type so <see cref="DataBinaryReader"/> can create them again.
    /// </summary>
    public class DataBinaryWriter : BinaryWriter
    {
        public DataBinaryWriter(Stream Output, Encoding Encoding, bool LeaveOpen) : base(Output, Encoding, LeaveOpen)
        {
        }

        /// <summary>
        /// A flag telling whether a string follows, then the string.
        /// </summary>
        public override void Write(string Value)
        {
            base.Write(Value != null);
            if (Value != null)
            {
                base.Write(Value);
            }
        }

        public void WriteNullString(string Value)
        {
            Write(Value);
        }

        /// <summary>
        /// The type of the value (or null), then the value itself.
        /// </summary>
        public void Write(ISerializable Value)
        {
            if (Value == null)
            {
                Write((string)null);
                return;
            }

            Type type = Value.GetType();
            Write(type.FullName + ", " + type.Assembly.GetName().Name);
            Value.Write(this);
        }

        /// <summary>
        /// The count, then each value with its type; null is written as an empty list.
        /// </summary>
        public void Write(IEnumerable<ISerializable> Values)
        {
            ISerializable[] values = Values == null ? new ISerializable[0] : Values.ToArray();
            Write(values.Length);
            foreach (ISerializable value in values)
            {
                Write(value);
            }
        }

        /// <summary>
        /// The count (-1 for null), then each string.
        /// </summary>
        public void Write(string[] Values)
        {
            Write(Values == null ? -1 : Values.Length);
            if (Values != null)
            {
                foreach (string value in Values)
                {
                    Write(value);
                }
            }
        }

        /// <summary>
        /// A primitive value behind a tag of its type. A value of any other type is kept as its
        /// text.
        /// </summary>
        public void WriteObject(object Value)
        {
            switch (Value)
            {
                case null: Write((byte)ObjectTag.Null); break;
                case double d: Write((byte)ObjectTag.Double); Write(d); break;
                case string s: Write((byte)ObjectTag.String); Write(s); break;
                case int i: Write((byte)ObjectTag.Int); Write(i); break;
                case long l: Write((byte)ObjectTag.Long); Write(l); break;
                case bool b: Write((byte)ObjectTag.Bool); Write(b); break;
                case DateTime t: Write((byte)ObjectTag.DateTime); Write(t.ToBinary()); break;
                case decimal m: Write((byte)ObjectTag.Decimal); Write(m); break;
                case float f: Write((byte)ObjectTag.Float); Write(f); break;
                case short h: Write((byte)ObjectTag.Short); Write(h); break;
                default: Write((byte)ObjectTag.String); Write(Value.ToString()); break;
            }
        }
    }

    internal enum ObjectTag : byte
    {
        Null, Double, String, Int, Long, Bool, DateTime, Decimal, Float, Short
    }
}
