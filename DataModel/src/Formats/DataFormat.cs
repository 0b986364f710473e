/*
 * Base for value formats: subclasses turn a raw value into its display form in Apply, and GetValue
 * wraps that with an optional per-instance memo keyed by the input value. Only Name and UseCache
 * are serialized; the memo starts empty and is never written.
 */
using DataModel.Data.DataFiles.IO;
using System.Collections.Generic;

namespace DataModel.Data.Formats
{
    public abstract class DataFormat : ISerializable
    {
        public string Name { get; set; }
        public bool UseCache { get; set; }
        protected Dictionary<object, object> Cache { get; set; }

        public DataFormat()
        {
            UseCache = true;
            Cache = new Dictionary<object, object>();
        }

        public void ClearCache()
        {
            Cache.Clear();
        }
        /// <summary>
        /// With caching on, each distinct input is converted once and later calls reuse the stored
        /// result; a null Value throws from the dictionary lookup in that mode.
        /// </summary>
        public object GetValue(object Value)
        {
            object ConvertedValue;
            if (UseCache)
            {
                if (!Cache.TryGetValue(Value, out ConvertedValue))
                {
                    ConvertedValue = Cache[Value] = Apply(Value);
                }
            }
            else
            {
                ConvertedValue = Apply(Value);
            }
            return ConvertedValue;
        }
        protected abstract object Apply(object Value);

        public virtual void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Name);
            Writer.Write(UseCache);
        }

        public virtual void Read(DataBinaryReader Reader)
        {
            Name = Reader.ReadString();
            UseCache = Reader.ReadBoolean();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
