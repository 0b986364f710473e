using DataModel.Data.Formats.SASFormats.Defaults;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Data.Formats.SASFormats
{
    /// <summary>
    /// Character format: the name is "$" plus a base name that must appear in _supportedFormats,
    /// and Apply returns values unchanged.
    /// </summary>
    public class SASCharFormat : SASDefaultFormat
    {
        private static HashSet<string> _supportedFormats = new HashSet<string>();

        public SASCharFormat()
        {
        }

        public SASCharFormat(string Name, short FieldLength, short NumberDecimals) : base(Name, FieldLength, NumberDecimals)
        {
        }

        public override bool Validate()
        {
            // numberdecimals must be 0 for char formats
            if (NumberDecimals > 0)
            {
                return false;
            }

            // name must not be null or empty and must start with a leading $
            if (String.IsNullOrEmpty(Name) || Name[0]!='$')
            {
                return false;
            }

            // alphanumeric format must be in supported list
            string BaseName = Name.Substring(1);
            if (String.IsNullOrEmpty(BaseName) || !_supportedFormats.Contains(BaseName))
            {
                return false;
            }
            return true;
        }

        protected override object Apply(object Value)
        {
            return Value;
        }
    }
}
