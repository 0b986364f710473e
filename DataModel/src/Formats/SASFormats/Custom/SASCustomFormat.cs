/*
 * Maps values to labels through an ordered list of range passes: the first pass whose range holds
 * the value supplies the label, and a value no pass matches comes back unchanged. The
 * parameterless constructor leaves Passes null for Read to fill.
 */
using DataModel.Data.DataFiles.IO;
using System.Collections.Generic;
using Utilities;

namespace DataModel.Data.Formats.SASFormats.Custom
{
    public class SASCustomFormat : SASFormat
    {
        public List<SASCustomFormatPass> Passes { get; set; }

        public SASCustomFormat()
        {
        }

        public SASCustomFormat(string Name) : base(Name)
        {
            Passes = new List<SASCustomFormatPass>();
        }

        public SASCustomFormat(string Name, params SASCustomFormatPass[] Passes) : base(Name)
        {
            this.Passes = new List<SASCustomFormatPass>(Passes);
        }

        protected override object Apply(object Value)
        {
            object ResValue = Value;
            // Example: passes 1–5 to "Low" and 6–10 to "High"; 7 misses the first, which hands it
            // back unchanged, and gets "High" from the second.
            foreach (SASCustomFormatPass Pass in Passes)
            {
                bool HasBeenApplied;
                ResValue = Pass.Apply(ResValue, out HasBeenApplied);
                if (HasBeenApplied)
                {
                    break;
                }
            }
            return ResValue;
        }

        public override void Write(DataBinaryWriter Writer)
        {
            base.Write(Writer);
            Writer.Write(Passes);
        }

        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);
            Passes = new List<SASCustomFormatPass>(Reader.ReadMany<SASCustomFormatPass>());
        }
    }
}
