/*
 * Numeric format that hands every value back unchanged; Validate accepts a name only if it is in
 * _supportedFormats, and nothing in this class adds to that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Data.Formats.SASFormats.Defaults
{
    public class SASNumericFormat : SASDefaultFormat
    {
        private static HashSet<string> _supportedFormats = new HashSet<string>();

        public SASNumericFormat()
        {
        }

        public SASNumericFormat(string Name,short FieldLength, short NumberDecimals) : base(Name,FieldLength,NumberDecimals)
        {
        }

        public override bool Validate()
        {
            if (String.IsNullOrEmpty(Name) || !_supportedFormats.Contains(Name))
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
