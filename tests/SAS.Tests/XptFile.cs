using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace SAS.Tests
{
    /// <summary>
    /// Writes a small SAS transport (V5) file: numeric AGE (label "Age in years", format 8.1) and
    /// character CODE (length 8, label "Code", format $8.) over three observations: 70.5 "C+D-1",
    /// -1.25 "ab" and a missing value "x". The observations fill 48 bytes of the last 80-byte
    /// record; blanks pad the rest.
    /// </summary>
    static class XptFile
    {
        public static string Write()
        {
            string path = Path.Combine(Path.GetTempPath(), "sample_" + Guid.NewGuid().ToString("N") + ".xpt");
            var bytes = new List<byte>();
            void Record(string text) => bytes.AddRange(Encoding.ASCII.GetBytes(text.PadRight(80)));
            void Pad() { while (bytes.Count % 80 != 0) bytes.Add(0x20); }
            const string Head = "HEADER RECORD*******";
            const string Zeros = "000000000000000000000000000000";

            Record(Head + "LIBRARY HEADER RECORD!!!!!!!" + Zeros);
            Record("SAS     SAS     SASLIB  9.4     X64_7PRO" + new string(' ', 24) + "01JAN24:00:00:00");
            Record("01JAN24:00:00:00");
            Record(Head + "MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000140");
            Record(Head + "DSCRPTR HEADER RECORD!!!!!!!" + Zeros);
            Record("SAS     SAMPLE  SASDATA 9.4     X64_7PRO" + new string(' ', 24) + "01JAN24:00:00:00");
            Record("01JAN24:00:00:00");
            Record(Head + "NAMESTR HEADER RECORD!!!!!!!000000" + "0002" + "00000000000000000000");
            bytes.AddRange(Namestr(1, 1, "AGE", "Age in years", "", 8, 1));
            bytes.AddRange(Namestr(2, 2, "CODE", "Code", "$", 8, 0));
            Pad();
            Record(Head + "OBS     HEADER RECORD!!!!!!!" + Zeros);
            foreach (var (age, code) in new[] { ((double?)70.5, "C+D-1"), (-1.25, "ab"), (null, "x") })
            {
                bytes.AddRange(Ibm(age));
                bytes.AddRange(Encoding.ASCII.GetBytes(code.PadRight(8)));
            }
            Pad();
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        static byte[] Namestr(short type, short number, string name, string label, string format, short formatlength, short decimals)
        {
            var b = new byte[140];
            void Short(int at, short v) { b[at] = (byte)(v >> 8); b[at + 1] = (byte)v; }
            void Text(int at, int length, string t) => Encoding.ASCII.GetBytes(t.PadRight(length)).CopyTo(b, at);
            Short(0, type);
            Short(4, 8);
            Short(6, number);
            Text(8, 8, name);
            Text(16, 40, label);
            Text(56, 8, format);
            Short(64, formatlength);
            Short(66, decimals);
            Text(72, 8, "");
            return b;
        }

        /// <summary>
        /// IBM mainframe double: sign and base-16 exponent (biased by 64) in the first byte, then a
        /// 56-bit fraction. A missing value is "." followed by zeros.
        /// </summary>
        static byte[] Ibm(double? value)
        {
            var b = new byte[8];
            if (value == null)
            {
                b[0] = (byte)'.';
                return b;
            }
            double v = Math.Abs(value.Value);
            int exponent = 64;
            while (v >= 1) { v /= 16; exponent++; }
            while (v < 1 / 16d) { v *= 16; exponent--; }
            ulong fraction = (ulong)(v * 72057594037927936d);
            b[0] = (byte)((value < 0 ? 0x80 : 0) | exponent);
            for (int i = 7; i >= 1; i--) { b[i] = (byte)fraction; fraction >>= 8; }
            return b;
        }
    }

    /// <summary>
    /// SQLite's native library here is built for x64 only: elsewhere the test is skipped, saying so.
    /// </summary>
    sealed class X64FactAttribute : FactAttribute
    {
        public X64FactAttribute()
        {
            if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.X64)
                Skip = "SQLite's native library is for x64 only; this processor is " + System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
        }
    }
}
