/*
 * Parses SAS transport files made of 80-byte records: a library header, then one or more members,
 * each with its own headers, fixed-size NAMESTR variable descriptors and a block of fixed-width
 * rows, every block filled out to an 80-byte boundary. ReadDataFile checks the library header and
 * calls ReadSasDataset once per member. When another member follows, that call leaves the stream
 * at its header and returns true. With LoadPartial a dataset keeps at most 10000 rows and stores
 * where it stopped in StreamPosition, from which ReadRemainingDataFile appends further chunks.
 * Numeric fields are IBM hexadecimal floats, decoded by ReadDouble_IBMMainframe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DataModel.Data.DataFiles.Variables;
using Utilities.Collections;
using DataModel.Data.DataFiles.Datasets;

namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// The file reader for SAS V5 xpt files.
    /// </summary>
    public class XPTFileIO : DataFileIO
    {
        /// <summary>
        /// Constructs a new XPTFileIO.
        /// </summary>
        public XPTFileIO()
        {
            // Several datasets per file are supported, and only reading is offered: no output
            // extensions are listed.
            MultiSupport = true;
            SupportedInputFiles = new[] {".xpt"};
            SupportedOutputFiles = new string[0];
            Name = "XPT";
        }

        #region Constant data
        /// <summary>
        /// Each header record starts with this fixed text and must be followed only by zero or
        /// space bytes up to 80; ReadRecordAssert checks both.
        /// </summary>
        private const string FirstHeader = "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!" +
                                           "000000000000000000000000000000";
        /// <summary>
        /// Unlike the others, this prefix is followed by a three-digit NAMESTR size and two blank
        /// bytes, so ReadSasDataset checks it by hand.
        /// </summary>
        private const string MemberHeader = "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!" +
                                            "000000000000000001600000000";
        private const string DescriptorHeader = "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!" +
                                                "000000000000000000000000000000";
        /// <summary>
        /// After this prefix come a four-digit variable count and twenty '0' characters before the
        /// two blank bytes.
        /// </summary>
        private const string NameStrHeader = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!" +
                                             "000000";
        private const string ObservationHeader = "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!" +
                                                 "000000000000000000000000000000";
        #endregion

        #region Read methods
        /// <summary>
        /// Reads a xpt file from the given <see cref="Stream"/>.
        /// </summary>
        /// <param name="Stream">the <see cref="Stream"/> from which to read the data.</param>
        /// <param name="Position">the position at which the instance was in the Stream after reading.</param>
        /// <param name="LoadPartial">specifies whether the instance should be loaded partially.</param>
        /// <returns>the loaded <see cref="DataFile"/>.</returns>
        /// <exception cref="IOException">if the steam contains invalid or unsupported format.</exception>
        public override DataFile ReadDataFile(Stream Stream, out long Position, bool LoadPartial = false)
        {
            SASDataFile sasDataFile = new SASDataFile();

            // One 80-byte buffer is reused for every header record of the file and of its
            // datasets.
            byte[] buffer = new byte[80];

            ReadRecordAssert(buffer, Stream, FirstHeader);
            // The second library record holds five 8-byte text fields at offsets 0 to 39, blank
            // bytes 40 to 63 and the creation date in bytes 64 to 79.
            ReadRecord(buffer, Stream);

            sasDataFile.SasSymbols = new string[2];
            sasDataFile.SasSymbols[0] = Encoding.UTF8.GetString(buffer, 0, 8);
            sasDataFile.SasSymbols[1] = Encoding.UTF8.GetString(buffer, 8, 8);
            sasDataFile.SasLib = Encoding.UTF8.GetString(buffer, 16, 8);
            sasDataFile.SasVersion = Encoding.UTF8.GetString(buffer, 24, 8);
            sasDataFile.OperatingSystem = Encoding.UTF8.GetString(buffer, 32, 8);

            AssertPadding(buffer, 24, 40);

            DateTime dateTime;

            ReadDate(buffer, 64, out dateTime);
            sasDataFile.CreationDate = dateTime;

            // The third record carries only the modified date in bytes 0 to 15; bytes 16 to 79
            // must be blank.
            ReadRecord(buffer, Stream);

            ReadDate(buffer, 0, out dateTime);
            sasDataFile.ModifiedDate = dateTime;

            AssertPadding(buffer, 64);

            List<SASDataset> datasets = new List<SASDataset>();

            bool more;
            long tmpPosition;
            do
            {
                SASDataset sasDataset;
                // Each call consumes one member and returns true only when another member header
                // follows its rows.
                more = ReadSasDataset(buffer, Stream, LoadPartial, out sasDataset, out tmpPosition);
                // Overwritten on each pass, so it ends as the stream position after the last
                // dataset's loaded rows; each dataset keeps its own in StreamPosition.
                Position = tmpPosition;
                datasets.Add(sasDataset);
            } while (more);

            sasDataFile.Datasets = new BulkObservableCollection<Dataset>(datasets.ToArray());

            return sasDataFile;
        }

        /// <summary>
        /// Reads a xpt file from the given <see cref="Stream"/>.
        /// </summary>
        /// <param name="Stream">the <see cref="Stream"/> from which to read the data.</param>
        /// <param name="LoadPartial">specifies whether the instance should be loaded partially.</param>
        /// <returns>the loaded <see cref="DataFile"/>.</returns>
        /// <exception cref="IOException">if the steam contains invalid or unsupported format.</exception>
        public override DataFile ReadDataFile(Stream Stream, bool LoadPartial)
        {
            // The position reached is discarded; a caller that wants to resume later uses the
            // other overload or the dataset's StreamPosition.
            long pos = 0;
            return ReadDataFile(Stream, out pos, LoadPartial);
        }

        private static bool ReadSasDataset(byte[] Buffer, Stream Reader, bool LoadPartial,
            out SASDataset Dataset, out long Position)
        {
            ReadRecord(Buffer, Reader);

            // Only the prefix is compared here because the record goes on with the NAMESTR size
            // rather than blank bytes.
            if (!Encoding.UTF8.GetString(Buffer, 0, MemberHeader.Length).Equals(MemberHeader))
            {
                throw new IOException("Invalid member header, expected");
            }

            int namestrSize;
            // The size sets how many bytes each variable descriptor takes below; only 140 and 136
            // are accepted.
            if (!int.TryParse(Encoding.UTF8.GetString(Buffer, MemberHeader.Length, 3), out namestrSize) ||
                namestrSize != 140 && namestrSize != 136)
            {
                throw new IOException("Invalid NAMESTR size");
            }

            // With the 75-character prefix and three digits, this checks bytes 78 and 79.
            AssertPadding(Buffer, 80 - MemberHeader.Length - 3);

            ReadRecordAssert(Buffer, Reader, DescriptorHeader);

            AssertPadding(Buffer, 2);

            Dataset = new SASDataset();
            // The member's first descriptor record has the library record's layout: five 8-byte
            // fields, blank bytes 40 to 63, creation date at 64.
            ReadRecord(Buffer, Reader);

            Dataset.SasSymbol = Encoding.UTF8.GetString(Buffer, 0, 8);
            // Only the name is trimmed; the other header fields keep their space padding.
            Dataset.Name = Encoding.UTF8.GetString(Buffer, 8, 8).Trim();
            Dataset.SasData = Encoding.UTF8.GetString(Buffer, 16, 8);
            Dataset.SasVersion = Encoding.UTF8.GetString(Buffer, 24, 8);
            Dataset.OperatingSystem = Encoding.UTF8.GetString(Buffer, 32, 8);

            AssertPadding(Buffer, 24, 40);

            DateTime dateTime;
            ReadDate(Buffer, 64, out dateTime);
            Dataset.CreationDate = dateTime;

            // Second descriptor record: modified date at 0, blank bytes 16 to 31, a 40-byte label
            // at 32 and an 8-byte type at 72.
            ReadRecord(Buffer, Reader);

            ReadDate(Buffer, 0, out dateTime);
            Dataset.ModifiedDate = dateTime;

            AssertPadding(Buffer, 16, 16);

            Dataset.Label = Encoding.UTF8.GetString(Buffer, 32, 40);
            Dataset.Type = Encoding.UTF8.GetString(Buffer, 72, 8);

            ReadRecord(Buffer, Reader);

            if (Encoding.UTF8.GetString(Buffer, 0, NameStrHeader.Length) != NameStrHeader)
            {
                throw new IOException("Invalid NAMESTR header");
            }
            int variables;
            // The count is four digits wide, so at most 9999 variables can be declared.
            if (!int.TryParse(Encoding.UTF8.GetString(Buffer, NameStrHeader.Length, 4), out variables) ||
                variables < 0)
            {
                throw new IOException("Invalid NAMESTR header: Unable to read number of variables in the dataset");
            }
            if (Encoding.UTF8.GetString(Buffer, NameStrHeader.Length + 4, 20) != "00000000000000000000")
            {
                throw new IOException("Invalid NAMESTR header: Expected 0 padding");
            }

            AssertPadding(Buffer, 2);

            byte[] variableBuffer = new byte[namestrSize];
            SASVariable[] sasVariables = new SASVariable[variables];

            // Descriptors are read back to back, not one per 80-byte record; integer fields are
            // big-endian and text fields are trimmed.
            for (int i = 0; i < variables; i++)
            {
                ReadBuffer(variableBuffer, Reader, namestrSize);

                SASVariable sasVariable = new SASVariable();
                sasVariable.Type = (VariableType) ReadShort(variableBuffer, 0);
                sasVariable.NameHash = ReadShort(variableBuffer, 2);
                sasVariable.Length = ReadShort(variableBuffer, 4);
                // A positive length is required because rows are sliced into fields of exactly
                // these lengths and the check at the start of each field reads its first byte.
                if (sasVariable.Length <= 0)
                {
                    throw new IOException("Invalid NAMESTR: variable length must be positive");
                }
                sasVariable.Varnum = ReadShort(variableBuffer, 6);
                sasVariable.Name = Encoding.UTF8.GetString(variableBuffer, 8, 8).Trim();
                sasVariable.Label = Encoding.UTF8.GetString(variableBuffer, 16, 40).Trim();
                sasVariable.FormatName = Encoding.UTF8.GetString(variableBuffer, 56, 8).Trim();
                // When a format is named but its field length is 0, the length becomes 19,
                // matching the informat rule below.
                sasVariable.FormatFieldLength = ReadShort(variableBuffer, 64);
                if (!string.IsNullOrEmpty(sasVariable.FormatName) && sasVariable.FormatFieldLength == 0)
                {
                    sasVariable.FormatFieldLength = 19;
                }
                sasVariable.FormatNumberDecimals = ReadShort(variableBuffer, 66);
                sasVariable.FormatJustification = (SASVariable.Justification) ReadShort(variableBuffer, 68);
                sasVariable.Fill = Encoding.UTF8.GetString(variableBuffer, 70, 2).Trim();
                sasVariable.InputFormatName = Encoding.UTF8.GetString(variableBuffer, 72, 8).Trim();
                sasVariable.InformatFieldLength = ReadShort(variableBuffer, 80);
                // A named informat whose field length is 0 gets a length of 19.
                if (!string.IsNullOrEmpty(sasVariable.InputFormatName) && sasVariable.InformatFieldLength == 0)
                {
                    sasVariable.InformatFieldLength = 19;
                }
                sasVariable.InformatNumberDecimals = ReadShort(variableBuffer, 82);
                // The stored position is kept on the variable but rows are not sliced by it;
                // fields are taken in descriptor order.
                sasVariable.Position = ReadInt(variableBuffer, 84);
                // Bytes from 88 to the end of the descriptor are kept as text: 52 bytes for size
                // 140, 48 for size 136.
                sasVariable.Rest = Encoding.UTF8.GetString(variableBuffer, 88, namestrSize - 88);

                sasVariables[i] = sasVariable;
            }

            Dataset.Variables = new HashedObservableCollection<Variable>(sasVariables);

            int bytes = variables*namestrSize;
            // The descriptors are padded up to the next 80-byte boundary; for example 3 variables
            // of 140 bytes take 420 bytes, rounded to 480, so 60 fill bytes are read and checked.
            int rest = (int) Math.Ceiling(bytes/80d)*80 - bytes;
            byte[] restBuffer = new byte[rest];

            ReadBuffer(restBuffer, Reader, rest);

            AssertPadding(restBuffer, rest);
            
            ReadRecordAssert(Buffer, Reader, ObservationHeader);

            AssertPadding(Buffer, 2);

            // Read data start and find data end
            long dataStart = Reader.Position;
            long dataEnd = Reader.Length;

            // Records are scanned for the next member header; this relies on each member's rows
            // being padded to a multiple of 80 bytes, so a header starts on a record boundary.
            // When none is found the data runs to the end of the stream.
            while (Reader.Position != Reader.Length)
            {
                ReadRecord(Buffer, Reader);

                if (Encoding.UTF8.GetString(Buffer, 0, MemberHeader.Length).Equals(MemberHeader))
                {
                    // dataEnd is the start of the member header record, so the next ReadSasDataset
                    // call reads that record again.
                    dataEnd = Reader.Position - 80;
                    break;
                }
            }
            // Rewinding is needed before IsBlank and the row reads, which both measure from
            // dataStart.
            Reader.Position = dataStart;

            // With no variables the row length is 0 and no observations are counted.
            int rowLength = sasVariables.Sum(v => v.Length);

            // Integer division counts whole rows in the block, fill included; e.g. 9 rows of 8
            // bytes fill 72 bytes padded to 80, giving 10, and the loop below drops the blank
            // tenth row that starts at byte 72.
            long observationCount = rowLength > 0 ? (dataEnd - dataStart)/rowLength : 0;

            // The rows end with blank fill up to an 80-byte boundary, so a row of blanks that
            // starts within the last 80 bytes is fill, not an observation.
            while (observationCount > 0 && dataEnd - (dataStart + (observationCount - 1)*rowLength) < 80 &&
                   IsBlank(Reader, dataStart + (observationCount - 1)*rowLength, rowLength))
            {
                observationCount--;
            }

            // The full count is narrowed to int and kept even when fewer rows are loaded now.
            Dataset.ObservationCount = (int) observationCount;
            int rows = 0;
            // A partial load takes at most the first 10000 rows; the rest wait for
            // ReadRemainingDataFile.
            if (LoadPartial)
            {
                if (Dataset.ObservationCount > 10000)
                {
                    rows = 10000;
                }
                else
                {
                    rows = (int) observationCount;
                }
            }
            else
            {
                rows = (int) observationCount;
            }

            // Values are gathered by column, one array per variable, each of length rows.
            object[][] values = new object[sasVariables.Length][];
            for (int variable = 0; variable < variables; variable++)
            {
                values[variable] = new object[rows];
            }

            // Read data
            for (int row = 0; row < rows; row++)
            {
                // Fields lie back to back in descriptor order, each exactly Length bytes wide.
                for (int variable = 0; variable < variables; variable++)
                {
                    byte[] valueBuffer = new byte[sasVariables[variable].Length];
                    ReadBuffer(valueBuffer, Reader, valueBuffer.Length);

                    // A field of a '.' followed only by zero bytes is stored as
                    // double.NegativeInfinity without being parsed; continue skips the assignment
                    // below.
                    if (valueBuffer[0] == '.') {
                        if (valueBuffer.Skip(1).All(b => b == '\0'))
                        {
                            values[variable][row] = double.NegativeInfinity;
                            continue;
                        }
                    }

                    object value;
                    if (sasVariables[variable].Type == VariableType.Numeric)
                    {
                        try
                        {
                            // Fields shorter than 8 bytes are widened with trailing zero bytes
                            // inside ReadDouble_IBMMainframe.
                            value = ReadDouble_IBMMainframe(valueBuffer);
                        }
                        catch
                        {
                            // Any exception from the conversion is reported as an IOException.
                            throw new IOException("Invalid value: Unable to parse floating number");
                        }
                    }
                    else
                    {
                        // Character fields are decoded as Latin-1 and lose trailing blanks.
                        value = Encoding.GetEncoding(28591).GetString(valueBuffer, 0, valueBuffer.Length).TrimEnd();
                    }
                    values[variable][row] = value;
                }
            }

            // Each value is wrapped with its zero-based row index.
            for (int variable = 0; variable < variables; variable++)
            {
                List<VariableContent> contents = new List<VariableContent>();
                for (int row = 0; row < values[variable].Count(); row++)
                {
                    object value = values[variable][row];
                    contents.Add(new VariableContent(value, row));
                }
                sasVariables[variable].Values = new BulkObservableCollection<VariableContent>(contents);
            }

            // The fill after the loaded rows is skipped. A partial load stops after 10000 rows,
            // and since 10000 is 125 times 80, rows*rowLength is then a multiple of 80 and nothing
            // is skipped, leaving the stream at the next unread row.
            bytes = rows*rowLength;
            rest = (int) Math.Ceiling(bytes/80d)*80 - bytes;
            byte[] restBuffer2 = new byte[rest];

            ReadBuffer(restBuffer2, Reader, rest);

            AssertPadding(restBuffer2, rest);

            // The stream position after the loaded rows is both returned and stored on the dataset
            // for ReadRemainingDataFile.
            Position = Dataset.StreamPosition = Reader.Position;

            if (dataEnd == Reader.Length)
            {
                return false;
            }
            else
            {
                // The stream is moved to the next member header so the next call starts there.
                Reader.Position = dataEnd;
                return true;
            }
        }

        /// <summary>
        /// Appends up to LoadCount more rows to the dataset whose name matches DatasetName, reading
        /// them from the stream position stored for that dataset by the previous read.
        /// </summary>
        public override DataFile ReadRemainingDataFile(DataFile LoadedData, Stream Reader, long Position,
            out long NewPosition, string DatasetName, int LoadCount)
        {
            byte[] buffer = new byte[80];
            SASDataFile sasDataFile = (SASDataFile) LoadedData;
            // Names are compared after ToLower on both sides.
            SASDataset sasDataset = (SASDataset) sasDataFile.Datasets.FirstOrDefault(d => d.Name.ToLower() == DatasetName.ToLower());
            Variable[] variables = sasDataset.Variables.ToArray();
            int variablesCount = variables.Count();

            // Resumes where the earlier reads of this dataset stopped. The file's one Position is
            // the last dataset's, so it cannot serve a file with several datasets.
            Reader.Position = sasDataset.StreamPosition;

            long dataStart = Reader.Position;
            long dataEnd = Reader.Length;

            while (Reader.Position != Reader.Length)
            {
                ReadRecord(buffer, Reader);

                if (Encoding.UTF8.GetString(buffer, 0, MemberHeader.Length).Equals(MemberHeader))
                {
                    dataEnd = Reader.Position;
                    break;
                }
            }
            // The scan moves the stream, so it is returned to the resume point before rows are
            // read.
            Reader.Position = dataStart;

            // Row width is the sum of the field lengths, as when the dataset was first read.
            int rowLength = variables.Sum(v => ((SASVariable) v).Length);
            int rows = 0;
            bool lastChunk = false;
            // rows is LoadCount or what remains of ObservationCount after Observations, whichever
            // is smaller; e.g. 25000 observations with Observations at 10000 and LoadCount 10000
            // give 10000 rows now, and once Observations reaches 20000 the next call takes 5000 as
            // the last chunk.
            if (sasDataset.ObservationCount - sasDataset.Observations > LoadCount)
            {
                rows = LoadCount;
            }
            else
            {
                rows = sasDataset.ObservationCount - sasDataset.Observations;
                // With no rows left, the fill was skipped by the read that loaded the last row.
                lastChunk = rows > 0;
            }

            object[][] values = new object[variables.Length][];
            for (int variable = 0; variable < variablesCount; variable++)
            {
                values[variable] = new object[rows];
            }

            // Read data
            for (int row = 0; row < rows; row++)
            {
                for (int variable = 0; variable < variablesCount; variable++)
                {
                    // Rows are decoded as in ReadSasDataset: fields back to back, '.' plus zero
                    // bytes as NegativeInfinity, numerics as IBM floats, text as Latin-1 without
                    // trailing blanks.
                    byte[] valueBuffer = new byte[((SASVariable)variables[variable]).Length];
                    ReadBuffer(valueBuffer, Reader, valueBuffer.Length);

                    if (valueBuffer[0] == '.') {
                        if (valueBuffer.Skip(1).All(b => b == '\0'))
                        {
                            values[variable][row] = double.NegativeInfinity;
                            continue;
                        }
                    }

                    object value;
                    if (variables[variable].Type == VariableType.Numeric)
                    {
                        try
                        {
                            value = ReadDouble_IBMMainframe(valueBuffer);
                        }
                        catch
                        {
                            throw new IOException("Invalid value: Unable to parse floating number");
                        }
                    }
                    else
                    {
                        value = Encoding.GetEncoding(28591).GetString(valueBuffer, 0, valueBuffer.Length).TrimEnd();
                    }
                    values[variable][row] = value;
                }
            }

            for (int variable = 0; variable < variablesCount; variable++)
            {
                List<VariableContent> contents = new List<VariableContent>();
                for (int row = 0; row < values[variable].Count(); row++)
                {
                    object value = values[variable][row];
                    // Row indexes continue from the values already held, so after 10000 loaded
                    // rows the first new one gets index 10000.
                    contents.Add(new VariableContent(value, row + sasDataset.Variables[variable].Values.Count));
                }
                sasDataset.Variables[variable].Values.AddRange(contents);
            }

            // Only the end of the dataset is padded, to an 80-byte boundary counted from its first row.
            long bytes = lastChunk ? (long)sasDataset.ObservationCount*rowLength : 0;
            // Example: 25001 rows of 8 bytes make 200008 bytes, rounded up to 200080, so 72 fill
            // bytes are skipped after the last chunk; other chunks skip nothing.
            int rest = (int)(Math.Ceiling(bytes / 80d) * 80 - bytes);
            byte[] restBuffer2 = new byte[rest];

            ReadBuffer(restBuffer2, Reader, rest);

            AssertPadding(restBuffer2, rest);

            // The new position lets the following call resume after these rows.
            NewPosition = sasDataset.StreamPosition = Reader.Position;

            return sasDataFile;
        }

        #region Read helper methods

        /// <summary>
        /// Reads one 80-byte record into the start of Buffer and returns the count Stream.Read
        /// reports.
        /// </summary>
        private static int ReadRecord(byte[] Buffer, Stream Reader)
        {
            return ReadBuffer(Buffer, Reader, 80);
        }

        private static int ReadBuffer(byte[] Buffer, Stream Reader, int Count)
        {
            return Reader.Read(Buffer, 0, Count);
        }

        /// <summary>
        /// Whether the Count bytes at Position are all spaces; the stream position is kept.
        /// </summary>
        private static bool IsBlank(Stream Reader, long Position, int Count)
        {
            long current = Reader.Position;
            byte[] buffer = new byte[Count];
            Reader.Position = Position;
            ReadBuffer(buffer, Reader, Count);
            // The position is restored because the caller goes on to read rows from where the
            // stream stood before.
            Reader.Position = current;
            return buffer.All(b => b == ' ');
        }

        private static void ReadRecordAssert(byte[] Buffer, Stream Reader, string ExpectedValue)
        {
            ReadRecord(Buffer, Reader);

            // Only the expected prefix is compared; AssertPadding then requires the remainder of
            // the record to be blank.
            if (Encoding.UTF8.GetString(Buffer, 0, ExpectedValue.Length) != ExpectedValue)
            {
                throw new IOException("Expected value: " + ExpectedValue);
            }

            AssertPadding(Buffer, 80 - ExpectedValue.Length);
        }

        /// <summary>
        /// Checks Count bytes starting at Ind, or the last Count bytes of Buffer when Ind is -1;
        /// each must be a zero byte or a space, e.g. Count 2 on an 80-byte record checks bytes 78
        /// and 79.
        /// </summary>
        private static void AssertPadding(byte[] Buffer, int Count, int Ind = -1)
        {
            if (Ind == -1)
            {
                Ind = Buffer.Length - Count;
            }
            for (int i = Ind; i < Ind + Count; i++)
            {
                if (Buffer[i] != 0 && Buffer[i] != 32)
                {
                    throw new IOException("Invalid padding found");
                }
            }
        }

        private static void ReadDate(byte[] Buffer, int Index, out DateTime Date)
        {
            // Dates are 16 characters: day, three-letter month and two-digit year, then hours,
            // minutes and seconds joined by colons; anything else throws.
            string dateString = Encoding.UTF8.GetString(Buffer, Index, 16);
            if (!DateTime.TryParseExact(dateString, "ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out Date))
            {
                throw new IOException("Invalid date format: " + dateString);
            }
        }

        private static short ReadShort(byte[] Buffer, int Ind)
        {
            // Fields are big-endian, so the two bytes are reversed before BitConverter reads them
            // in little-endian order on a little-endian machine.
            return BitConverter.ToInt16(Buffer.Skip(Ind).Take(2).Reverse().ToArray(), 0);
        }

        private static int ReadInt(byte[] Buffer, int Ind)
        {
            return BitConverter.ToInt32(Buffer.Skip(Ind).Take(4).Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Decodes an IBM hexadecimal float: a sign bit, a 7-bit base-16 exponent biased by 64 and
        /// a 56-bit fraction. For example 41 10 00 00 00 00 00 00 gives exponent 65 and fraction
        /// 0x100000/2^24 = 0.0625, so the value is 0.0625*16 = 1.
        /// </summary>
        private static double ReadDouble_IBMMainframe(byte[] Buffer)
        {
            if (Buffer.Length < 8)
            {
                byte[] newBuffer = new byte[8 - Buffer.Length];
                for (int i = 0; i < newBuffer.Length; i++)
                {
                    newBuffer[i] = 0;
                }
                // Short fields keep the high-order bytes, so zeros are appended on the right to
                // complete the 8-byte form.
                Buffer = Buffer.Concat(newBuffer).ToArray();
            }

            // parse IBM float number
            byte[] buffer = Buffer.Reverse().ToArray();

            // buffer is the field reversed, so buffer[7] is its first byte, holding the sign bit
            // and exponent.
            int sign = (buffer[7] & 0x80) >> 7 == 0 ? 1 : -1;
            int exponent = buffer[7] & 0x7f;
            int fractionHigh = (buffer[6] << 16) + (buffer[5] << 8) + (buffer[4]);
            uint fractionLow = ((uint) buffer[3] << 24) + ((uint) buffer[2] << 16) + ((uint) buffer[1] << 8) + (buffer[0]);
            // The high 24 fraction bits are divided by 2^24 and the low 32 by 2^56, giving a
            // fraction from 0 up to but not including 1.
            double mantissa = (fractionHigh/16777216d) + (fractionLow/72057594037927936d);

            // Input with a clear sign bit, zero exponent and zero fraction returns 0 directly.
            if (sign == 1 && exponent == 0 && mantissa == 0)
            {
                return 0;
            }

            return sign*mantissa*Math.Pow(16, exponent - 64);
        }

        #endregion

        #endregion
    }
}
