/*
 * Renders SAS date, time and datetime numbers as text: the value is read as whole days or seconds
 * counted from 1 January 1960, a .NET format pattern is chosen from Name, FieldLength and
 * NumberDecimals, and the result is cut to FieldLength and upper-cased. Dates and datetimes go
 * through DateTime with the invariant culture; time-of-day formats go through TimeSpan, with the
 * hours written in by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Utilities;

namespace DataModel.Data.Formats.SASFormats.Defaults
{
    public class SASDateTimeFormat : SASDefaultFormat
    {
        /// <summary>
        /// Validate accepts exactly these names, and each one has a case in Apply, so a validated
        /// format never reaches the NotImplementedException branch.
        /// </summary>
        private static HashSet<string> _supportedFormats = new HashSet<string>
        {
            "DATETIME",
            "DATE",
            "DDMMYY",
            "HHMM",
            "HOUR",
            "MMDDYY",
            "MONTH",
            "TIME",
            "YYMMDD",
            "IS8601DA",
            "E8601DA",
            "IS8601DN",
            "E8601DN",
            "IS8601DT",
            "E8601DT",
            "IS8601TM",
            "E8601TM"
        };

        public SASDateTimeFormat()
        {
        }

        public SASDateTimeFormat(string Name, short FieldLength, short NumberDecimals) : base(Name, FieldLength, NumberDecimals)
        {
        }

        /// <summary>
        /// Names are matched case-sensitively against the set; null or empty fails before the
        /// lookup.
        /// </summary>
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
            TimeSpan TS = default(TimeSpan);
            long TimeInSeconds;
            // Doubles are truncated toward zero, so 3725.9 seconds counts as 3725; negative
            // infinity and any type other than double or long come back unchanged.
            if (Value is double)
            {
                if (double.IsNegativeInfinity((double)Value))
                {
                    return Value;
                }
                TimeInSeconds = (long)(double)Value;
            }
            else if (Value is long)
            {
                TimeInSeconds = (long)Value;
            }
            else
            {
                return Value;
            }

            DateTime? CompleteDateTime = null;
            string Format;
            switch (Name)
            {
                case "DATETIME":
                    CompleteDateTime = GetDateTime(TimeInSeconds);
                    // Widths above 18 get a four-digit year; the loop below then drops trailing
                    // parts that do not fit.
                    Format = FieldLength > 18 ? "ddMMMyyyy:HH:mm:ss" : "ddMMMyy:HH:mm:ss";
                    string[] SubFormats = Format.Split(new char[] { ':' });
                    int PrefixLength = 0;
                    // PrefixLength counts each part plus its colon; with FieldLength 13 and
                    // "ddMMMyy:HH:mm:ss" it runs 7, 10, 13, then 16 exceeds 13 at i = 3, so
                    // Take(3) keeps "ddMMMyy:HH:mm".
                    for (int i = 0; i < SubFormats.Length; i++)
                    {
                        PrefixLength += SubFormats[i].Length;
                        if (i!=0)
                        {
                            PrefixLength++;
                        }
                        if (PrefixLength > FieldLength)
                        {
                            Format = String.Join(":", SubFormats.Take(i));
                            break;
                        }
                    }
                    if (NumberDecimals>0)
                    {
                        // .NET custom formats allow at most seven 'f' digits, hence the cap; TIME
                        // and the ISO branches use the same cap.
                        Format = Format + "." + new String(Enumerable.Repeat('f', Math.Min(7, (int)NumberDecimals)).ToArray());
                    }
                    break;
                case "DATE":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        // Example: day 0 with FieldLength 9 gives "01Jan1960", upper-cased later
                        // to "01JAN1960".
                        Format = FieldLength >= 11 ? "dd-MMM-yyyy" : FieldLength >= 9 ? "ddMMMyyyy" : "ddMMMyy";
                        break;
                    }
                case "DDMMYY":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        Format = FieldLength <= 4 ? "ddMM" : FieldLength == 5 ? "dd/MM" : FieldLength <= 7 ? "ddMMyy" : FieldLength == 8 ? "dd/MM/yy" : "dd/MM/yyyy";
                        if (Name.Length > 7)
                        {
                            Format = Format.Replace('/', Name[6]);
                        }
                        break;
                    }
                case "HHMM":
                    {
                        TS = GetTime(TimeInSeconds);
                        if (NumberDecimals > 0)
                        {
                            // Seconds become hundredths of a minute: 30 seconds gives 50, and
                            // NumberDecimals 1 keeps "5".
                            int MinuteFraction = (int)(TS.Seconds / 60d * 100d);
                            string Decimals = MinuteFraction.ToString("00");
                            Decimals = Decimals.Substring(0, Math.Min(Decimals.Length, (int)NumberDecimals));
                            // TimeSpan formats have no total-hours specifier, so the absolute
                            // whole hours are quoted in as a literal and the sign is added at the
                            // end.
                            Format = "'" + Math.Abs((long)TS.TotalHours).ToString("00") + "':mm.'" + Decimals + "'";
                            break;
                        }
                        // Without decimals the span first goes through the Round extension with a
                        // one-minute step, then hours and minutes are taken from the result.
                        TS = TS.Round(TimeSpan.FromMinutes(1));
                        Format = "'" + Math.Abs((long)TS.TotalHours).ToString("00") + "':mm";
                        break;
                    }
                case "HOUR":
                    {
                        TS = GetTime(TimeInSeconds);
                        if (NumberDecimals > 0)
                        {
                            // Minutes become hundredths of an hour: 45 minutes gives 75, and
                            // NumberDecimals 1 keeps "7".
                            int HourFraction = (int)(TS.Minutes / 60d * 100d);
                            string Decimals = HourFraction.ToString("00");
                            Decimals = Decimals.Substring(0, Math.Min(Decimals.Length, (int)NumberDecimals));
                            Format = "'" + Math.Abs((long)TS.TotalHours) + "'.'" + Decimals + "'";
                            break;
                        }
                        TS = TS.Round(TimeSpan.FromHours(1));
                        Format = "'" + Math.Abs((long)TS.TotalHours) + "'";
                        break;
                    }
                case "MMDDYY":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        Format = FieldLength <= 4 ? "MMdd" : FieldLength == 5 ? "MM/dd" : FieldLength <= 7 ? "MMddyy" : FieldLength == 8 ? "MM/dd/yy" : "MM/dd/yyyy";
                        if (Name.Length > 7)
                        {
                            Format = Format.Replace('/', Name[6]);
                        }
                        break;
                    }
                case "MONTH":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        // A lone custom specifier needs the % prefix, or "M" would be read as the
                        // standard month-day pattern; day 0 gives "1".
                        Format = "%M";
                        break;
                    }
                case "TIME":
                    {
                        TS = GetTime(TimeInSeconds);
                        Format = "'" + Math.Abs((long)TS.TotalHours) + "':mm:ss";
                        if (NumberDecimals > 0)
                        {
                            string Fraction = new String(Enumerable.Repeat('f', Math.Min(7, (int)NumberDecimals)).ToArray());
                            Format = Format + "." + Fraction;
                        }
                        break;
                    }
                case "YYMMDD":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        Format = FieldLength <= 4 ? "yyMM" : FieldLength == 5 ? "yy-MM" : FieldLength <= 7 ? "yyMMdd" : FieldLength == 8 ? "yy-MM-dd" : "yyyy-MM-dd";
                        if (Name.Length > 7)
                        {
                            Format = Format.Replace('-', Name[6]);
                        }
                        break;
                    }
                case "IS8601DA":
                case "E8601DA":
                    {
                        CompleteDateTime = GetDate(TimeInSeconds);
                        Format = "yyyy-MM-dd";
                        break;
                    }
                case "IS8601DN":
                case "E8601DN":
                    {
                        // These names read the value as seconds, unlike the IS8601DA and E8601DA
                        // names, which read it as days.
                        CompleteDateTime = GetDateTime(TimeInSeconds);
                        Format = "yyyy-MM-dd";
                        break;
                    }
                case "IS8601DT":
                case "E8601DT":
                    {
                        CompleteDateTime = GetDateTime(TimeInSeconds);
                        Format = "yyyy-MM-ddTHH:mm:ss";
                        if (NumberDecimals>0)
                        {
                            string Fraction = new String(Enumerable.Repeat('f', Math.Min(7, (int)NumberDecimals)).ToArray());
                            Format = Format + "." + Fraction;
                        }
                        break;
                    }
                case "IS8601TM":
                case "E8601TM":
                    {
                        TS = GetTime(TimeInSeconds);
                        Format = "hh:mm:ss";
                        if (NumberDecimals > 0)
                        {
                            string Fraction = new String(Enumerable.Repeat('f', Math.Min(7, (int)NumberDecimals)).ToArray());
                            Format = Format + "." + Fraction;
                        }
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("Format not implemented");
                    }
            }

            string StrRes;
            // Only the date-based cases set CompleteDateTime; HHMM, HOUR, TIME and the ISO time
            // names leave it null and format TS instead.
            if (CompleteDateTime!=null)
            {
                StrRes = ((DateTime)CompleteDateTime).ToString(Format, CultureInfo.InvariantCulture);
            }
            else
            {
                // TimeSpan custom formats need ':' and '.' escaped as literals; for TIME with 3725
                // seconds, "'1':mm:ss" becomes "'1'\:mm\:ss" and gives "1:02:05".
                StrRes = TS.ToString(Format.Replace(":", @"\:").Replace(".", @"\."));
                // TimeSpan custom formats print no sign, so -3725 seconds also renders "1:02:05"
                // and the minus is prepended here.
                if (TS.Ticks<0)
                {
                    StrRes = StrRes.Insert(0, "-");
                }
            }

            // The text is cut to FieldLength and then upper-cased, so FieldLength 5 turns
            // "01Jan1960" into "01JAN".
            int MaxLength = Math.Min(StrRes.Length, FieldLength);
            return StrRes.Substring(0, MaxLength).ToUpper();
        }

        /// <summary>
        /// Reads the value as days since 1 January 1960; if AddDays leaves the DateTime range, the
        /// value is retried as seconds through GetDateTime.
        /// </summary>
        protected DateTime GetDate(long Value)
        {
            DateTime Res;
            try
            {
                Res = new DateTime(1960, 1, 1, 0, 0, 0);
                Res = Res.AddDays(Value);
            }
            catch
            {
                Res = GetDateTime(Value);
            }
            return Res;
        }
        /// <summary>
        /// Reads the value as seconds since 1 January 1960 and falls back to that base date itself
        /// if AddSeconds leaves the DateTime range, so callers always get a DateTime.
        /// </summary>
        protected DateTime GetDateTime(long Value)
        {
            DateTime Res;
            try
            {
                Res = new DateTime(1960, 1, 1, 0, 0, 0);
                Res = Res.AddSeconds(Value);
            }
            catch
            {
                Res = new DateTime(1960, 1, 1, 0, 0, 0);
            }
            return Res;
        }
        protected TimeSpan GetTime(long Value)
        {
            return TimeSpan.FromSeconds(Value);
        }
    }
}
