/*
 * Reads .sas7bdat files through the SAS OLE DB provider into a DataFile holding one SASDataset.
 * ReadDataFile opens the provider on the file's folder, fills a DataTable with all rows or the
 * first 10000, appends a DSTNCT column of zeros, and asks GetDataProperties for SASVariable
 * metadata keyed by column name, including a matching DSTNCT entry. Each column's cells become
 * VariableContent items, with database nulls stored as negative infinity and doubles rounded to
 * the column's format decimals. ReadRemainingDataFile reopens the provider later and appends
 * further rows to the visible variables, matched by column index. Writing and the stream-position
 * and R-based reads throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Data_Viewer.Extensions;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using Utilities;
using Utilities.Collections;

namespace Data_Viewer.IO
{
    public class SASFileReader : DataFileIO
    {
        /// <summary>
        /// -1 makes each column take FORMAT_DECIMAL from the schema; any other value is applied to
        /// every column and also drives the rounding of doubles.
        /// </summary>
        public short FormatNumberDecimals { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SASFileReader() : base()
        {
            MultiSupport = true;
            SupportedInputFiles = new string[] { ".sas7bdat" };
            SupportedOutputFiles = new string[] { };
            Name = "SAS";
            FormatNumberDecimals = -1; // use the formatnumber from SAS
        }

        /// <summary>
        /// Read a file with properties listed in FileIO type class
        /// </summary>
        /// <param name="fi">A FileInfo object representing the input file</param>
        /// <param name="LoadPartial">Specifies if the file needs to be loaded partially, by pages - optional, default is false</param>
        /// <returns>DataFile containing loaded data</returns>
        public new DataFile ReadDataFile(FileInfo fi, bool LoadPartial = false)
        {
            // The dataset and table name comes from the file name, e.g. "Demo.SAS7BDAT" becomes
            // "demo.sas7bdat", then "demo", then "DEMO".
            string DataSetName = fi.Name.ToLower().Replace(".sas7bdat", "").ToUpper();

            Hashtable sasvarhashtable = new Hashtable();

            OleDbConnection SASConn;
            OleDbConnectionStringBuilder OleDbConnSB = new OleDbConnectionStringBuilder();
            OleDbConnSB.Provider = "sas.LocalProvider.1";
            // The data source is the folder, not the file; the provider exposes the datasets in it
            // as tables named by DataSetName.
            OleDbConnSB.DataSource = fi.DirectoryName;

            SASConn = new OleDbConnection(OleDbConnSB.ConnectionString);

            try
            {
                SASConn.Open();
            }
            catch (Exception e)
            {
                throw new IOException("Unable to open OleDbConnection", e);
            }
            OleDbCommand SASCmd = SASConn.CreateCommand();
            // With TableDirect the CommandText is taken as a table name, so the whole table is
            // returned without a query.
            SASCmd.CommandType = CommandType.TableDirect;
            SASCmd.CommandText = DataSetName;
            OleDbDataAdapter da = new OleDbDataAdapter(SASCmd);
            DataSet ds = new DataSet();

            try
            {
                // A partial load takes records 0 to 9999; ReadRemainingDataFile continues from
                // there with a 1-based FromIndex.
                if (LoadPartial)
                    da.Fill(ds, 0, 10000, DataSetName);
                else
                    da.Fill(ds, DataSetName);
            }
            catch (Exception e)
            {
                throw new IOException("Unable to fill dataset", e);
            }
            DataTable dt;
            dt = ds.Tables[0];
            // Every row gets a DSTNCT value of 0 so the column lines up with the DSTNCT metadata
            // that GetDataProperties adds, and it ends up as a hidden variable.
            dt.Columns.Add("DSTNCT", typeof(double));
            for (int i = 0; i < dt.Rows.Count; i++)
                dt.Rows[i]["DSTNCT"] = 0;

            // Metadata is read while the connection is still open, before it is closed.
            sasvarhashtable = GetDataProperties(SASConn, DataSetName, FormatNumberDecimals);
            SASConn.Close();

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string ColumnName = dt.Columns[i].ColumnName;
                if (sasvarhashtable.ContainsKey(ColumnName))
                {
                    SASVariable sv = sasvarhashtable[ColumnName] as SASVariable;
                    if (sv != null)
                    {
                        // The caption shows label over name, e.g. label "Age at visit" on column
                        // AGE gives "Age at visit\n(AGE)".
                        dt.Columns[i].Caption = sv.Label + "\n(" + dt.Columns[i].ColumnName + ")";
                    }
                }
            }

            foreach (DataColumn dc in dt.Columns)
            {
                // The cast expects a metadata entry for every column, DSTNCT included.
                SASVariable sv = (SASVariable)sasvarhashtable[dc.ColumnName];
                if (sv.Values == null)
                {
                    sv.Values = new BulkObservableCollection<VariableContent>();
                }
                BulkObservableCollection<VariableContent> vc = new BulkObservableCollection<VariableContent>();
                for (int rownumber = 0; rownumber < dt.Rows.Count; rownumber++)
                {
                    DataRow dr = dt.Rows[rownumber];
                    object val;
                    // Negative infinity marks a missing value and keeps the cell out of the
                    // rounding below.
                    if (dr[dc].GetType() == typeof(DBNull))
                        val = Double.NegativeInfinity;
                    else
                        val = dr[dc];
                    // The first value whose text is 10 characters long switches the column's
                    // format name, and the change holds for all later rows.
                    if (sv.FormatName == "E8601DA" && val.ToString().Length == 10) sv.FormatName = "E8601DT";
                    // With FormatNumberDecimals 2 the loop builds "{0:0}", then "{0:0.0}", then
                    // "{0:0.00}", so 3.14159 is formatted to "3.14" and stored as decimal 3.14; if
                    // the conversion throws, the original double is kept.
                    if (val is Double && !Double.IsNegativeInfinity(Convert.ToDouble(val)) && sv.FormatNumberDecimals > 0)
                    {
                        string FormatString = "{0:0}";
                        for (int i = 0; i <= sv.FormatNumberDecimals; i++)
                        {
                            if (i == 1)
                                FormatString = FormatString.Replace("}", ".0}");
                            if (i > 1)
                                FormatString = FormatString.Replace("}", "0}");
                        }
                        try
                        {
                            val = Convert.ToDecimal(string.Format(FormatString, val));
                        }
                        catch
                        {
                        }
                    }
                    // Row indices here are 0-based positions in the loaded table.
                    vc.Add(new VariableContent(val, rownumber));
                }

                sv.Values = vc;

            }

            SASDataFile sdf = new SASDataFile(fi.Name);
            SASDataset sds = new SASDataset();
            sds.Name = DataSetName;
            sds.Variables = new HashedObservableCollection<Variable>();
            // The loop relies on the metadata count equalling the column count (schema columns
            // plus DSTNCT) and follows DataTable column order, sending DSTNCT to HiddenVariables
            // and the rest to Variables.
            for (int i = 0; i < sasvarhashtable.Count; i++)
            {
                if (dt.Columns[i].ColumnName == "DSTNCT")
                {
                    sds.HiddenVariables.Add((SASVariable)sasvarhashtable[dt.Columns[i].ColumnName]);
                }
                else
                    sds.Variables.Add((SASVariable)sasvarhashtable[dt.Columns[i].ColumnName]);
            }
            sdf.Datasets = new BulkObservableCollection<Dataset>(new Dataset[] { sds });
            return sdf;
        }

        /// <summary>
        /// A function to get property of OleDb database
        /// </summary>
        /// <param name="oledbconn">OleDbConnection</param>
        /// <param name="tablename">Name of the table in the oledb database</param>
        /// <returns>A hash table of SASvariable names and their respective proterties as SASVariable data type</returns>
        public static Hashtable GetDataProperties(OleDbConnection oledbconn, string tablename, short formatNumberDecimals)
        {
            Hashtable datatableinfo = new Hashtable();
            // The connection is opened only when it is closed or broken, so callers may pass an
            // open one.
            if (oledbconn.State == ConnectionState.Closed || oledbconn.State == ConnectionState.Broken)
            {
                oledbconn.Open();
            }

            int varcount = 0;
            // The restriction array is catalog, schema, table and column, so only this table's
            // columns are returned, one schema row per column.
            DataTable dt = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tablename, null });
            foreach (DataRow row in dt.Rows)
            {
                SASVariable SV = new SASVariable();
                SV.Name = DataPropertyValueToString(row["COLUMN_NAME"]);
                string varlabel = row["DESCRIPTION"] as string;
                SV.Label = varlabel;
                //get type of the SAS variable - OLE DB type 5 is numeric, anything else is text
                object typeobject = row["DATA_TYPE"];
                // A DBNull type gives Undefined; type code 5 is treated as numeric and every other
                // code as text.
                if (typeobject.GetType() == typeof(DBNull))
                    SV.Type = VariableType.Undefined;
                else if ((int)typeobject == 5)
                    SV.Type = VariableType.Numeric;
                else
                    SV.Type = VariableType.Text;

                if (SV.Type == VariableType.Text)
                {
                    //Gets the datalength of a column
                    if (short.TryParse(row["CHARACTER_OCTET_LENGTH"].ToString(), out short vLength))
                    {
                        SV.Length = vLength;
                    }
                }
                else
                {
                    SV.Length = 8;
                }

                SV.FormatName = DataPropertyValueToString(row["FORMAT_NAME"]);
                // The cast needs the provider to box the value as a short; a length of 0 falls
                // back to 200 for text and 19 otherwise.
                SV.FormatFieldLength = (short)row["FORMAT_LENGTH"];
                if (SV.FormatFieldLength == 0)
                {
                    SV.FormatFieldLength = SV.Type == VariableType.Text ? (short)200 : (short)19;
                }
                // -1 defers to the schema's decimals; any other value replaces them.
                if (formatNumberDecimals == -1)
                    SV.FormatNumberDecimals = (short)row["FORMAT_DECIMAL"];
                else
                    SV.FormatNumberDecimals = formatNumberDecimals;

                // Deal with inputformat
                SV.InputFormatName = DataPropertyValueToString(row["INFORMAT_NAME"]);
                SV.InformatFieldLength = (short)row["INFORMAT_LENGTH"];
                // A zero informat length borrows the format length set just above.
                if (SV.InformatFieldLength == 0)
                {
                    SV.InformatFieldLength = SV.FormatFieldLength;
                }
                SV.InformatNumberDecimals = (short)row["INFORMAT_DECIMAL"];
                //Variables are saved in hash table of collection as sasvariable
                if (int.TryParse(row["ORDINAL_POSITION"].ToString(), out int varposition))  // it is 1-based in oleDB
                {
                    SV.Position = varposition;
                    varcount = varposition;
                }
                // Hashtable.Add throws ArgumentException if two schema rows share a column name.
                datatableinfo.Add(SV.Name, SV);
            }

            // A synthetic numeric entry describing the DSTNCT column that ReadDataFile adds to its
            // table.
            SASVariable dsv = new SASVariable();
            dsv.Name = "DSTNCT";
            dsv.Label = "Distinct Count";
            dsv.Length = 8;
            dsv.FormatFieldLength = 19;
            dsv.FormatName = "";
            dsv.FormatNumberDecimals = 0;
            dsv.InputFormatName = "";
            dsv.InformatFieldLength = 19;
            dsv.InformatNumberDecimals = 0;
            dsv.Type = VariableType.Numeric;
            dsv.Position = varcount + 1;
            datatableinfo.Add(dsv.Name, dsv);
            return datatableinfo;
        }

        /// <summary>
        /// Null becomes an empty string, and so does the text "0"; DBNull.ToString() is already
        /// empty.
        /// </summary>
        private static string DataPropertyValueToString(object val)
        {
            string ret = string.Empty;
            if (val != null)
            {
                ret = val.ToString();
            }
            if (ret == "0")
            {
                ret = "";
            }
            return ret;
        }

        /// <summary>
        /// Read a file with properties listed in FileIO type class
        /// </summary>
        /// <param name="Fname">A string representing the name of the input file</param>
        /// <returns>DataFile containing loaded data</returns>
        public new DataFile ReadDataFile(string Fname)
        {
            // Loads the whole file, as LoadPartial is false.
            return ReadDataFile(new FileInfo(Fname));
        }

        /// <summary>
        /// Reads the file behind a file stream, see ReadDataFile(System.IO.FileInfo fi, bool LoadPartial=false)
        /// </summary>
        /// <param name="Stream">A file stream of the input file</param>
        /// <param name="LoadPartial"></param>
        /// <returns></returns>
        public override DataFile ReadDataFile(Stream Stream, bool LoadPartial)
        {
            // Only a FileStream carries a path, which the provider needs to find the folder; any
            // other stream throws NotSupportedException.
            if (Stream is FileStream)
            {
                return ReadDataFile(new FileInfo(((FileStream)Stream).Name), LoadPartial);
            }
            else
                throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, int FromIndex, int LoadCount)
        {
            // The cast expects the SASDataFile built by ReadDataFile.
            SASDataFile sdf = (SASDataFile)LoadedData;

            //Extract properties from the input file data
            string DataSetName = LoadedData.Name.ToLower().Replace(".sas7bdat", "").ToUpper();
            // The folder comes from the first dataset's ID.Location instead of a FileInfo.
            string parentFolder = Path.GetDirectoryName(sdf.Datasets[0].ID.Location);
            OleDbConnection SASConn;
            OleDbConnectionStringBuilder OleDbConnSB = new OleDbConnectionStringBuilder();
            OleDbConnSB.Provider = "sas.LocalProvider.1";
            OleDbConnSB.DataSource = parentFolder;
            SASConn = new OleDbConnection(OleDbConnSB.ConnectionString);

            try
            {
                SASConn.Open();
            }
            catch (Exception e)
            {
                throw new IOException("Unable to open OleDbConnection", e);
            }
            OleDbCommand SASCmd = SASConn.CreateCommand();
            SASCmd.CommandType = CommandType.TableDirect;
            SASCmd.CommandText = DataSetName;
            OleDbDataAdapter da = new OleDbDataAdapter(SASCmd);
            DataSet ds = new DataSet();

            try
            {
                // FromIndex is 1-based, so FromIndex 10001 starts at record 10000, right after a
                // partial load of 10000 rows.
                da.Fill(ds, FromIndex - 1, LoadCount, DataSetName);
            }
            catch (Exception e)
            {
                throw new IOException("Unable to fill dataset", e);
            }
            DataTable dt;
            dt = ds.Tables[0];

            // This table has no DSTNCT column, so index i matches the i-th visible variable,
            // provided the provider returns columns in the order used in ReadDataFile.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn dc = dt.Columns[i];
                SASVariable sv = (SASVariable)sdf.Datasets[0].Variables[i];
                BulkObservableCollection<VariableContent> vc = new BulkObservableCollection<VariableContent>();
                for (int rownumber = 0; rownumber < dt.Rows.Count; rownumber++)
                {
                    DataRow dr = dt.Rows[rownumber];
                    object val;
                    if (dr[dc].GetType() == typeof(DBNull))
                        val = Double.NegativeInfinity;
                    else
                        val = dr[dc];
                    // Same rounding as in ReadDataFile, without the format-name switch.
                    if (val is Double && !Double.IsNegativeInfinity(Convert.ToDouble(val)) && sv.FormatNumberDecimals > 0)
                    {
                        string FormatString = "{0:0}";
                        for (int i1 = 0; i1 <= sv.FormatNumberDecimals; i1++)
                        {
                            if (i1 == 1)
                                FormatString = FormatString.Replace("}", ".0}");
                            if (i1 > 1)
                                FormatString = FormatString.Replace("}", "0}");
                        }
                        try
                        {
                            val = Convert.ToDecimal(string.Format(FormatString, val));
                        }
                        catch
                        {
                        }
                    }
                    // Row indices continue the earlier load, e.g. FromIndex 10001 puts the first
                    // new row at index 10000.
                    vc.Add(new VariableContent(val, rownumber + FromIndex - 1));
                }
                // New values are appended to the existing ones rather than replacing them.
                sv.Values.AddRange(vc);
            }
            dt = null;
            // The same DataFile that was passed in is returned, now holding the added rows.
            return sdf;
        }

        /// <summary>
        /// Writing and the stream-position, DataTable and R-based reads are unsupported for SAS and
        /// throw NotSupportedException.
        /// </summary>
        public override void WriteDataFile(DataFile File, Stream Stream)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadDataFile(Stream Stream, out long Position, bool LoadPartial = false)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, Stream Reader, long Position, out long NewPosition, string DatasetName, int LoadCount)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataModel.Data.DataFiles.DataFile LoadedData, System.Data.DataTable DataTable)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadDataFile(Stream Stream, out Tuple<RDotNet.DataFrame, RDotNet.CharacterMatrix> Data, bool LoadPartial = false)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, string ObjectName, RDotNet.DataFrame DataFrame, RDotNet.CharacterMatrix Matrix, int FromIndex, int LoadCount)
        {
            throw new NotSupportedException();
        }
    }
}
