using DataModel.Data.DataFiles.IO;
using System;
using System.IO;
using Utilities;

namespace DataModel.Data.Formats.SASFormats.Custom
{
    /// <summary>
    /// One range-to-label rule: a value between Start and End, both inclusive, maps to Label.
    /// </summary>
    public class SASCustomFormatPass : ISerializable
    {
        public object Label { get; set; }
        public IComparable Start { get; set; }
        public IComparable End { get; set; }

        public SASCustomFormatPass()
        {
        }

        public SASCustomFormatPass(object Label, IComparable Start, IComparable End)
        {
            this.Label = Label;
            this.Start = Start;
            this.End = End;
        }

        /// <summary>
        /// Non-double numbers are converted to double first, so an int 5 matches a range of
        /// doubles. Text is compared with numeric bounds as a number when it reads as one, and a
        /// number with text bounds as its text. Both Start and End must then have exactly the type
        /// being compared, otherwise the value passes through unchanged.
        /// </summary>
        public object Apply(object Value,out bool Applied)
        {
            Applied = false;
            object ValueToCompare = Value;

            // converts numbers other than doubles to doubles before comparing
            double ValueAsDouble;
            if (Utilities.Extensions.IsNumber(Value) && !(Value is double) && Double.TryParse(Value.ToString(), out ValueAsDouble))
            {
                ValueToCompare = ValueAsDouble;
            }

            if (ValueToCompare is string && Start is double && End is double)
            {
                Convert(ref ValueToCompare);
            }
            else if (ValueToCompare is double && Start is string && End is string)
            {
                ValueToCompare = ValueToCompare.ToString();
            }

            if (Start.GetType()!=ValueToCompare.GetType() || End.GetType()!=ValueToCompare.GetType())
            {
                return Value;
            }

            // start must lesser or equals compared value
            if (Start.CompareTo(ValueToCompare) > 0)
            {
                return Value;
            }

            // end must greater or equals compared value
            if (End.CompareTo(ValueToCompare)<0)
            {
                return Value;
            }

            Applied = true;
            return Label;
        }

        public object Apply(object Value)
        {
            bool HasBeenApplied;
            return Apply(Value, out HasBeenApplied);
        }
        private void Convert(ref object Value)
        {
            double ValueAsDouble;
            if (Double.TryParse(Value.ToString(), out ValueAsDouble))
            {
                Value = ValueAsDouble;
            }
        }
        public virtual void Write(DataBinaryWriter Writer)
        {
            Writer.WriteObject(Label);
            Writer.WriteObject(Start);
            Writer.WriteObject(End);
        }
        /// <summary>
        /// Start and End must come back as IComparable, otherwise the stored data is rejected.
        /// </summary>
        public virtual void Read(DataBinaryReader Reader)
        {
            Label = Reader.ReadObject();
            Start = Reader.ReadObject() as IComparable;
            End = Reader.ReadObject() as IComparable;
            if (Start == null || End == null)
            {
                throw new IOException("Invalid data found");
            }
        }
    }
}
