using System;
using System.Globalization;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Small helpers on values, text and time spans.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// True for a boxed number of any of the numeric primitive types.
        /// </summary>
        public static bool IsNumber(this object Value)
        {
            return Value is sbyte || Value is byte || Value is short || Value is ushort || Value is int ||
                   Value is uint || Value is long || Value is ulong || Value is float || Value is double ||
                   Value is decimal;
        }

        /// <summary>
        /// The text of a value, never null: null and the missing number (negative infinity) give
        /// "NULL"; numbers are written in the invariant culture.
        /// </summary>
        public static string ToText(this object Value)
        {
            if (Value == null || Value is double && double.IsNegativeInfinity((double)Value))
            {
                return "NULL";
            }

            return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Removes every punctuation character, e.g. "age," gives "age".
        /// </summary>
        public static string StripPuncuation(this string Text)
        {
            return new string(Text.Where(c => !char.IsPunctuation(c)).ToArray());
        }

        /// <summary>
        /// Rounds to the nearest whole interval, halves away from zero: 90 s to a minute gives 2
        /// minutes.
        /// </summary>
        public static TimeSpan Round(this TimeSpan Span, TimeSpan Interval)
        {
            return TimeSpan.FromTicks((long)Math.Round(Span.Ticks / (double)Interval.Ticks, MidpointRounding.AwayFromZero) * Interval.Ticks);
        }
    }
}
