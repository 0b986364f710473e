/*
 * Builds SAS transport files byte by byte in memory and checks that XPTFileIO reads them whole and
 * in chunks. File lays out the library header records, then for each dataset a member header,
 * descriptor records, two 140-byte namestr entries and the rows, each row an 8-byte name followed
 * by an 8-byte IBM double from Ibm. Record and Pad keep every record on 80-byte boundaries. The
 * test reads a small and a large dataset whole, then partly, with ReadRemainingDataFile calls
 * continuing from the stream position each call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using Xunit;

namespace DataModel.Tests
{
    public class XptTests
    {
        const string H = "HEADER RECORD*******", Date = "01JAN20:10:00:00";
        static readonly string Zeros = new string('0', 30), Blanks = new string(' ', 24);

        /// <summary>
        /// PadRight never shortens, so text over 80 characters would break the record grid.
        /// </summary>
        static byte[] Record(string Text) => Encoding.ASCII.GetBytes(Text.PadRight(80));

        /// <summary>
        /// Big-endian two-byte integer, high byte first: 300 becomes 0x01, 0x2C.
        /// </summary>
        static IEnumerable<byte> Short(int Value) => new[] { (byte)(Value >> 8), (byte)Value };

        /// <summary>
        /// Space-pads to the field width; a longer value is not cut and would overflow its field.
        /// </summary>
        static byte[] Text(string Value, int Length) => Encoding.GetEncoding(28591).GetBytes(Value.PadRight(Length));

        /// <summary>
        /// An IBM mainframe double: sign, base-16 exponent biased by 64, 56-bit fraction.
        /// </summary>
        static IEnumerable<byte> Ibm(double Value)
        {
            // A missing value is a period followed by seven zero bytes; the reader is expected to
            // return it as negative infinity.
            if (double.IsNegativeInfinity(Value)) return new byte[] { (byte)'.', 0, 0, 0, 0, 0, 0, 0 };
            // Zero cannot be normalised, so it is written as eight zero bytes.
            if (Value == 0) return new byte[8];
            double abs = Math.Abs(Value);
            int exponent = 64;
            // Brings abs into [1/16, 1) while stepping the exponent from its bias of 64: 21915 is
            // divided by 16 four times to about 0.334, giving 68 (0x44); -1.5 is divided once to
            // 0.09375, giving 65 and a first byte of 0x80 | 65 = 0xC1.
            while (abs >= 1) { abs /= 16; exponent++; }
            while (abs < 1 / 16d) { abs *= 16; exponent--; }
            // The normalised fraction times 2^56 fits in 56 bits, and the seven bytes below take
            // it highest byte first.
            ulong fraction = (ulong)(abs * Math.Pow(2, 56));
            return new[] { (byte)((Value < 0 ? 0x80 : 0) | exponent) }
                .Concat(Enumerable.Range(0, 7).Select(i => (byte)(fraction >> (48 - 8 * i))));
        }

        static IEnumerable<byte> Namestr(int Type, int Number, string Name, string Label, string Format, int Width, int Position)
        {
            // The fields total 140 bytes per variable; Position is the byte offset within a row, 8
            // for VISIT after the 8-byte name.
            return Short(Type).Concat(Short(0)).Concat(Short(8)).Concat(Short(Number)).Concat(Text(Name, 8))
                .Concat(Text(Label, 40)).Concat(Text(Format, 8)).Concat(Short(Width)).Concat(Short(0))
                .Concat(Short(0)).Concat(new byte[2]).Concat(Text("", 8)).Concat(Short(0)).Concat(Short(0))
                .Concat(Short(0)).Concat(Short(Position)).Concat(new byte[52]);
        }

        /// <summary>
        /// Blank-fills up to the next multiple of 80; a list already on a boundary is left as is.
        /// </summary>
        static void Pad(List<byte> Bytes)
        {
            while (Bytes.Count % 80 != 0) Bytes.Add((byte)' ');
        }

        /// <summary>
        /// A transport file with one dataset per entry, each holding the character variable NAME
        /// and the numeric variable VISIT (format DATE9.); rows end with blank fill.
        /// </summary>
        static byte[] File(params (string Name, string[] Names, double[] Visits)[] Datasets)
        {
            var bytes = new List<byte>();
            bytes.AddRange(Record(H + "LIBRARY HEADER RECORD!!!!!!!" + Zeros));
            bytes.AddRange(Record("SAS     SAS     SASLIB  9.4     Linux   " + Blanks + Date));
            bytes.AddRange(Record(Date));
            foreach (var dataset in Datasets)
            {
                bytes.AddRange(Record(H + "MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000140"));
                bytes.AddRange(Record(H + "DSCRPTR HEADER RECORD!!!!!!!" + Zeros));
                bytes.AddRange(Record("SAS     " + dataset.Name.PadRight(8) + "SASDATA 9.4     Linux   " + Blanks + Date));
                bytes.AddRange(Record(Date + new string(' ', 16) + "Visits".PadRight(40) + "DATA"));
                bytes.AddRange(Record(H + "NAMESTR HEADER RECORD!!!!!!!000000" + "0002" + new string('0', 20)));
                bytes.AddRange(Namestr(2, 1, "NAME", "Subject name", "", 0, 0));
                bytes.AddRange(Namestr(1, 2, "VISIT", "Visit date", "DATE", 9, 8));
                // Two namestr entries take 280 bytes, padded here to 320.
                Pad(bytes);
                bytes.AddRange(Record(H + "OBS     HEADER RECORD!!!!!!!" + Zeros));
                // Each row is 16 bytes, so three rows take 48 and are padded to 80; 10003 rows
                // take 160048, padded to 160080.
                for (int i = 0; i < dataset.Names.Length; i++)
                {
                    bytes.AddRange(Text(dataset.Names[i], 8));
                    bytes.AddRange(Ibm(dataset.Visits[i]));
                }
                Pad(bytes);
            }
            return bytes.ToArray();
        }

        static void AssertRows(Dataset Dataset, string[] Names, double[] Visits)
        {
            Assert.Equal(Names, Dataset.Variables[0].Values.Select(v => (string)v.Content));
            Assert.Equal(Visits, Dataset.Variables[1].Values.Select(v => (double)v.Content));
            Assert.Equal(Enumerable.Range(0, Names.Length), Dataset.Variables[1].Values.Select(v => v.Index));
        }

        [Fact]
        public void ReadsTwoDatasetsWholeAndInPart()
        {
            string[] names = { "Ann", "A+B", "Bo" };
            double[] visits = { 21915, double.NegativeInfinity, -1.5 };
            // Enough rows that a partial read stops short, as the 10000 loaded below shows.
            string[] manyNames = Enumerable.Range(0, 10003).Select(i => "S" + i).ToArray();
            double[] manyVisits = Enumerable.Range(0, 10003).Select(i => (double)i).ToArray();
            byte[] data = File(("DM", names, visits), ("VS", manyNames, manyVisits));
            var io = new XPTFileIO();
            Assert.True(io.CanReadFile(".XPT"));

            var file = (SASDataFile)io.ReadDataFile(new MemoryStream(data), false);
            // The library name keeps the trailing blanks of its 8-byte field.
            Assert.Equal("SASLIB  ", file.SasLib);
            // The stamp written as Date in the second library record is parsed into a DateTime.
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 0), file.CreationDate);
            var dm = (SASDataset)file.Datasets[0];
            Assert.Equal(new[] { "DM", "VS" }, file.Datasets.Select(d => d.Name));
            var visit = (SASVariable)dm.Variables[1];
            Assert.Equal(new[] { "NAME", "VISIT" }, dm.Variables.Select(v => v.Name));
            Assert.Equal(new[] { VariableType.Text, VariableType.Numeric }, dm.Variables.Select(v => v.Type).ToArray());
            Assert.Equal("Subject name", ((SASVariable)dm.Variables[0]).Label);
            // The DATE format and width 9 come back joined as one format string, and the row
            // offset 8 as Position.
            Assert.Equal(("Visit date", "DATE9.", 8), (visit.Label, visit.GetFullFormatString(), visit.Position));
            AssertRows(dm, names, visits);
            Assert.Equal(3, dm.ObservationCount);
            AssertRows(file.Datasets[1], manyNames, manyVisits);

            var stream = new MemoryStream(data);
            // This overload also reports where in the stream reading stopped, which the later
            // calls start from.
            file = (SASDataFile)io.ReadDataFile(stream, out long position, true);
            AssertRows(file.Datasets[0], names, visits);
            var vs = (SASDataset)file.Datasets[1];
            // The first dataset is complete, while the second holds 10000 rows yet still knows its
            // full count of 10003.
            Assert.Equal((10003, 10000), (vs.ObservationCount, vs.Observations));
            // The dataset is named in lower case though stored as VS; once the rest is read, the
            // end position must be the file's full length, padding included.
            io.ReadRemainingDataFile(file, stream, position, out long end, "vs", 10000);
            AssertRows(vs, manyNames, manyVisits);
            Assert.Equal(data.Length, end);

            // Chunks that end inside an 80-byte record: only the dataset's end is padded, and a
            // call with no rows left reads nothing.
            file = (SASDataFile)io.ReadDataFile(stream = new MemoryStream(data), out position, true);
            // One row per call: the first three calls finish the three remaining rows, and the
            // fourth must add nothing and not move past the end.
            for (int chunk = 0; chunk < 4; chunk++)
            {
                io.ReadRemainingDataFile(file, stream, position, out position, "vs", 1);
            }
            AssertRows(file.Datasets[1], manyNames, manyVisits);
            Assert.Equal(data.Length, position);

            // With the partly loaded dataset first, its rows go on from where its own read stopped.
            data = File(("VS", manyNames, manyVisits), ("DM", names, visits));
            file = (SASDataFile)io.ReadDataFile(stream = new MemoryStream(data), out position, true);
            // With the partly read dataset first, the remaining rows must come from its own stop
            // position, and the DM rows after it stay as the first read loaded them.
            io.ReadRemainingDataFile(file, stream, position, out position, "vs", 10000);
            AssertRows(file.Datasets[0], manyNames, manyVisits);
            AssertRows(file.Datasets[1], names, visits);
        }
    }
}
