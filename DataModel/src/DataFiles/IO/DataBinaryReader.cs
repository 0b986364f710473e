/*
 * Reads back, field by field, a stream written by DataBinaryWriter, so each call must match the
 * writer's call in kind and order. Strings carry a presence flag, objects their "full name,
 * assembly name" type string, lists and string arrays a count, and loose values a one-byte
 * ObjectTag. Read<T> rebuilds an object from its type string and then lets that object's own Read
 * call these methods for its fields. Bad tags and unknown types end in IOException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// Reads what <see cref="DataBinaryWriter"/> wrote, creating objects of the concrete types
    /// that were written.
    /// </summary>
    public class DataBinaryReader : BinaryReader
    {
        public DataBinaryReader(Stream Input, Encoding Encoding, bool LeaveOpen) : base(Input, Encoding, LeaveOpen)
        {
        }

        public override string ReadString()
        {
            // The flag comes first, as DataBinaryWriter.Write(string) puts it: false stands for a
            // written null, and true means a length-prefixed string follows.
            return ReadBoolean() ? base.ReadString() : null;
        }

        public string ReadNullString()
        {
            return ReadString();
        }

        /// <summary>
        /// Creates the written type, with its parameterless constructor when it has one (private
        /// ones too), else without running a constructor, and lets it read itself. A written null
        /// gives null.
        /// </summary>
        public T Read<T>() where T : ISerializable
        {
            string typeName = ReadString();
            // The writer writes a null type name for a null object.
            if (typeName == null)
            {
                return default(T);
            }

            Type type = FindType(typeName);
            // When no constructor runs, field initializers do not run either, so the type's Read
            // must set every field it relies on.
            object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);

            ((ISerializable)value).Read(this);
            return (T)value;
        }

        /// <summary>
        /// Reads a whole list written by <see cref="DataBinaryWriter.Write(IEnumerable{ISerializable})"/>.
        /// </summary>
        public IEnumerable<T> ReadMany<T>() where T : ISerializable
        {
            // Entries written as null come back as null items in the list.
            int count = ReadInt32();
            List<T> values = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                values.Add(Read<T>());
            }
            return values;
        }

        public IEnumerable<T> ReadActions<T>() where T : ISerializable
        {
            return ReadMany<T>();
        }

        public string[] ReadStringArray()
        {
            int count = ReadInt32();
            // The writer marks a null array with a count of -1.
            if (count < 0)
            {
                return null;
            }

            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = ReadString();
            }
            return values;
        }

        public object ReadObject()
        {
            // The tag bytes follow ObjectTag's declared order. A value whose type had no tag was
            // written as text, so it comes back as a string.
            ObjectTag tag = (ObjectTag)ReadByte();
            switch (tag)
            {
                case ObjectTag.Null: return null;
                case ObjectTag.Double: return ReadDouble();
                case ObjectTag.String: return ReadString();
                case ObjectTag.Int: return ReadInt32();
                case ObjectTag.Long: return ReadInt64();
                case ObjectTag.Bool: return ReadBoolean();
                // The kind and ticks come back as DateTime.ToBinary packed them.
                case ObjectTag.DateTime: return DateTime.FromBinary(ReadInt64());
                case ObjectTag.Decimal: return ReadDecimal();
                case ObjectTag.Float: return ReadSingle();
                case ObjectTag.Short: return ReadInt16();
                default: throw new IOException("Invalid value tag " + tag);
            }
        }

        /// <summary>
        /// Finds a type by "full name, assembly name", also among the assemblies already loaded.
        /// </summary>
        private static Type FindType(string TypeName)
        {
            Type type = Type.GetType(TypeName);
            if (type != null)
            {
                return type;
            }

            // Takes the text before the first comma, the full name, and uses the first loaded
            // assembly that defines it.
            string fullName = TypeName.Split(',')[0];
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new IOException("Unknown type " + TypeName);
            }
            return type;
        }
    }
}
