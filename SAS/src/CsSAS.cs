/*
 * Reads SAS datasets into DataTables, along with the metadata of their variables and of the
 * dataset itself, by three routes. The SAS OLE DB provider is used through System.Data.OleDb,
 * ADODB schema recordsets supply single properties, and an in-process parser reads XPT transport
 * files without any provider. Other methods write SAS programs, run them in batch and read back
 * what they produce: a table of column descriptions, or XPT copies of datasets. SASDataset is the
 * main entry point; its overloads differ only in how errors come back. Small helpers locate the
 * newest SAS work folder and open SAS online help in the default browser.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Management;
using System.Globalization;
using System.Linq;

namespace SAS
{
    /// <summary>
    /// Holds no state. Callers pass a path or an already built connection. Errors come back as
    /// message strings through out parameters, or as dialogs, depending on the overload.
    /// </summary>
    public static class CsSAS
    {
        /// <summary>
        /// Create a datatable from a SAS dataset.
        /// </summary>
        /// <param name="dsetpath">Path of the dataset</param>
        /// <returns>DataTable</returns>
        public static DataTable SASDataset(string dsetpath)
        {
            string error;
            // Convenience overload: it delegates to the full overload, then shows any error text
            // in a message box before returning the table, which may be null.
            DataTable dt = SASDataset(dsetpath, out error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
            }
            return dt;
        }

        /// <summary>
        /// Create a datatable from a SAS dataset.
        /// </summary>
        /// <param name="dsetpath">Path of the dataset</param>
        /// <returns>DataTable</returns>
        public static DataTable SASDataset(string dsetpath, out string message)
        {
            Hashtable varproperties;
            // The variable properties are computed but thrown away here; only the table and the
            // message reach the caller.
            return SASDataset(dsetpath, out message, out varproperties);
        }

        /// <summary>
        /// Create a datatable from a SAS dataset.
        /// </summary>
        /// <param name="dsetpath">Path of the dataset</param>
        /// <returns>DataTable</returns>
        public static DataTable SASDataset(string dsetpath, out string message, out Hashtable varproperties)
        {
            // Both out values are set before any check, so every early return leaves an empty
            // Hashtable and an empty message rather than unassigned values.
            varproperties = new Hashtable();
            message = string.Empty;

            // A null, empty or whitespace path returns null with a message, before FileInfo would
            // throw on it.
            if (string.IsNullOrWhiteSpace(dsetpath))
            {
                message = "Please select a valid dataset path.";
                return null;
            }

            FileInfo file = new FileInfo(dsetpath);
            if (!file.Exists)
            {
                message = "Please select a valid dataset.";
                return null;
            }

            // The extension test is case-sensitive, so only a lower-case ".xpt" takes this branch.
            if (file.FullName.EndsWith(".xpt"))
            {
                // The transport file is parsed in-process with no provider. Only the first member
                // of a multi-member file is returned. Its properties come from the
                // DataTableVarProperties that ReadSasDataset stores in each column's
                // ExtendedProperties.
                List<DataTable> dtables = DataTableFromXPT(dsetpath);
                if (dtables.Count > 0)
                {
                    foreach (DataColumn col in dtables[0].Columns)
                    {
                        varproperties[col.ColumnName] = col.ExtendedProperties[typeof(DataTableVarProperties)];
                    }
                    return dtables[0];
                }
            }

            OleDbConnection conn = null;
            string tablname = null;

            try
            {
                OleDbConnectionStringBuilder providerdatasource = new OleDbConnectionStringBuilder();

                if (file.FullName.EndsWith(".sas7bdat"))
                {
                    // The provider opens the folder as a library, and the dataset is a table in
                    // it.
                    providerdatasource.Provider = "sas.LocalProvider.1";
                    providerdatasource.DataSource = file.DirectoryName;
                    conn = new OleDbConnection(providerdatasource.ConnectionString);
                    // The table name is the file name without extension in upper case; for
                    // example, adsl.sas7bdat gives ADSL.
                    tablname = file.Name.ToLower().Replace(".sas7bdat", string.Empty).ToUpper();
                }

                conn.Open();
            }
            catch (Exception ex)
            {
                // The exception message and stack trace are appended to the user text, so the
                // caller gets the full failure detail in one string.
                message = string.Format(
                      "An error has occurred when accessing the file '{0}'. Please check that SAS or the SAS Providers for OLE DB (downloadable from SAS support site at http://support.sas.com/downloads/browse.htm?fil=&cat=64) is installed on your computer, or that the file is not corrupted.",
                      dsetpath) + ex.Message + ex.StackTrace;
                return null;
            }

            OleDbCommand cmd = conn.CreateCommand();
            // TableDirect makes the provider open the table by its name, so no SQL text is built.
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = tablname;
            OleDbDataAdapter oDA = new OleDbDataAdapter(cmd);

            DataSet oDS = new DataSet();

            try
            {
                // Fill reads every row into memory, which is why an out-of-memory case is handled
                // separately below.
                oDA.Fill(oDS, tablname);
            }
            catch (NullReferenceException)
            {
                // This path returns null with the message still empty, so the one-argument
                // overload shows no dialog.
                conn.Close();
                return null; ;
            }
            catch (OutOfMemoryException)
            {
                message = "Datasly ran out of memory during loading of the dataset. Consider installing the 64-bit version of Datasly to solve this issue.";
                conn.Close();
                return null; ;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                conn.Close();
                return null; ;
            }

            DataTable dt = oDS.Tables[0];

            string propertiesmessage;
            // The properties are read on the same connection, which is still open, and only then
            // is it closed. GetDataProperties swallows its own errors and returns whatever entries
            // it collected.
            varproperties = GetDataProperties(conn, tablname, out propertiesmessage);
            // A message from the properties read is kept only when no earlier message was set.
            if (string.IsNullOrWhiteSpace(message))
            {
                message = propertiesmessage;
            }

            conn.Close();

            // Properties of the dataaset is used to set the DataTable columns caption accordingly.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string colname = dt.Columns[i].ColumnName;
                if (varproperties.ContainsKey(colname))
                {
                    DataTableVarProperties varproperty = varproperties[colname] as DataTableVarProperties;
                    if (varproperty != null)
                    {
                        // The caption shows the label above the name; for example, label "Age" on
                        // column AGE gives "Age\n(AGE)". Columns without an entry keep their
                        // default caption.
                        dt.Columns[i].Caption = varproperty.Label + "\n(" + dt.Columns[i].ColumnName + ")";
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Return datatable with all the properties of the library.
        /// </summary>
        /// <param name="oledbconn"></param>
        /// <returns></returns>
        public static DataTable GetDataLibraryProperties(OleDbConnection oledbconn)
        {
            // Catalog, Schema, TableName, TableType
            string[] restrictions = new string[4];
            // The four restriction slots are catalog, schema, table name and table type; only the
            // type is set, so every table in the library is listed.
            restrictions[3] = "TABLE";
            return oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, restrictions);
        }

        /// <summary>
        /// Return the schema information of a dataset.
        /// </summary>
        /// <param name="datasetpath"></param>
        /// <returns></returns>
        public static OleDbSchemaTableInfo GetDatasetProperties(string datasetpath)
        {
            try
            {
                FileInfo file = new FileInfo(datasetpath);
                OleDbConnectionStringBuilder providerdatasource = new OleDbConnectionStringBuilder();
                // A .sas7bdat file is opened through its folder, while an .xpt file below names
                // the file itself with the XPT file format option.
                providerdatasource.Provider = "sas.LocalProvider.1";
                providerdatasource.DataSource = file.DirectoryName;

                OleDbConnection conn = null;
                string tablename = null;
                if (file.FullName.EndsWith(".xpt"))
                {
                    conn = new OleDbConnection("Provider= sas.LocalProvider.1; Data Source=" + datasetpath + "; SAS File Format = XPT");
                    tablename = file.Name.ToLower().Replace(".xpt", string.Empty).ToUpper();
                }
                else if (file.FullName.EndsWith(".sas7bdat"))
                {
                    conn = new OleDbConnection(providerdatasource.ConnectionString);
                    tablename = file.Name.ToLower().Replace(".sas7bdat", string.Empty).ToUpper();
                }

                conn.Open();

                // Only the third restriction, the table name, is filled; the empty catalog and
                // schema are passed as given.
                DataTable dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new string[] { "", "", tablename });
                // No matching row means the dataset is not known to the provider, and null is
                // returned.
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                OleDbSchemaTableInfo res = new OleDbSchemaTableInfo();

                // Values are matched by column name, so the rowset's column order does not matter.
                // Columns the provider does not return leave the property at its default.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    DataColumn col = dt.Columns[i];
                    if (col.ColumnName == "TABLE_CATALOG")
                    {
                        res.TABLE_CATALOG = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "TABLE_SCHEMA")
                    {
                        res.TABLE_SCHEMA = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "TABLE_NAME")
                    {
                        res.TABLE_NAME = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "TABLE_TYPE")
                    {
                        res.TABLE_TYPE = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "TABLE_GUID")
                    {
                        res.TABLE_GUID = CsTools.ObjectToGuid(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "TABLE_PROPID")
                    {
                        res.TABLE_PROPID = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "DATE_CREATED")
                    {
                        res.DATE_CREATED = CsTools.ObjectToDateTime(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "DATE_MODIFIED")
                    {
                        res.DATE_MODIFIED = CsTools.ObjectToDateTime(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "DESCRIPTION")
                    {
                        res.DESCRIPTION = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "LOGICAL_RECORD_COUNT")
                    {
                        res.LOGICAL_RECORD_COUNT = CsTools.ObjectToLong(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "PHYSICAL_RECORD_COUNT")
                    {
                        res.PHYSICAL_RECORD_COUNT = CsTools.ObjectToLong(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "RECORD_LENGTH")
                    {
                        res.RECORD_LENGTH = CsTools.ObjectToInt(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "COMPRESSED")
                    {
                        res.COMPRESSED = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "INDEXED")
                    {
                        res.INDEXED = CsTools.ObjectToBool(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "SAS_DATASET_TYPE")
                    {
                        res.SAS_DATASET_TYPE = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "SAS_DATASET_LABEL")
                    {
                        res.SAS_DATASET_LABEL = CsTools.ObjectToString(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "SAS_DATASET_ENCODING")
                    {
                        res.SAS_DATASET_ENCODING = CsTools.ObjectToInt(dt.Rows[0].ItemArray[i]);
                    }
                    else if (col.ColumnName == "SAS_DATASET_WINDOWS_CODEPAGE")
                    {
                        res.SAS_DATASET_WINDOWS_CODEPAGE = CsTools.ObjectToInt(dt.Rows[0].ItemArray[i]);
                    }
                }

                conn.Close();

                return res;
            }
            catch (Exception)
            {
                // Any exception, including a failed open, turns into a null result with no
                // message.
                return null;
            }
        }

        /// <summary>
        /// Returns visual properties of a SAS dataset stored in a Hastable.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static Hashtable GetDataProperties(string dsetpath, out string message)
        {
            FileInfo file = new FileInfo(dsetpath);
            OleDbConnection conn = null;
            string tablname = null;

            try
            {
                OleDbConnectionStringBuilder providerdatasource = new OleDbConnectionStringBuilder();
                providerdatasource.Provider = "sas.LocalProvider.1";
                // As in SASDataset, a .sas7bdat is reached through its folder and an .xpt through
                // its own path.
                providerdatasource.DataSource = file.DirectoryName;

                if (file.FullName.EndsWith(".xpt"))
                {
                    conn = new OleDbConnection("Provider= sas.LocalProvider.1; Data Source=" + dsetpath + "; SAS File Format = XPT");
                    tablname = file.Name.ToLower().Replace(".xpt", string.Empty).ToUpper();
                }
                else if (file.FullName.EndsWith(".sas7bdat"))
                {
                    conn = new OleDbConnection(providerdatasource.ConnectionString);
                    tablname = file.Name.ToLower().Replace(".sas7bdat", string.Empty).ToUpper();
                }

                conn.Open();
            }
            catch (Exception ex)
            {
                message = string.Format(
                      "An error has occurred when accessing the file '{0}'. Please check that SAS or the SAS Providers for OLE DB (downloadable from SAS support site at http://support.sas.com/downloads/browse.htm?fil=&cat=64) is installed on your computer, or that the file is not corrupted. 2 ",
                      dsetpath) + ex.Message + ex.StackTrace;
                return null;
            }

            // The work is done by the connection overload below; this method only opens and closes
            // the connection.
            Hashtable res = GetDataProperties(conn, tablname, out message);
            try
            {
                // Failures on close are ignored, so the properties already read are still
                // returned.
                conn.Close();
            }
            catch (Exception)
            {
            }
            return res;
        }

        static public Hashtable GetDataProperties(OleDbConnection oledbconn, string tablename, out string message)
        {
            Hashtable res = new Hashtable();
            message = string.Empty;
            try
            {
                // A closed or broken connection is reopened. If that fails, the message is
                // recorded and execution continues; the schema call then fails inside the outer
                // try, and an empty table is returned.
                if (oledbconn.State == ConnectionState.Closed || oledbconn.State == ConnectionState.Broken)
                {
                    try
                    {
                        oledbconn.Open();
                    }
                    catch (Exception e)
                    {
                        message = "An error occurred when connecting to the dataset:\n" + e.Message;
                    }
                }

                // Catalog, Schema, TableName
                string[] restrictions = new string[4];
                // Index 2 is the table-name restriction, which limits the Columns rowset to one
                // dataset.
                restrictions[2] = tablename;

                DataTable dt = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictions);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];

                    DataTableVarProperties varinfo = new DataTableVarProperties();

                    // Name becomes the Hashtable key, and SASDataset looks it up by DataColumn
                    // name.
                    varinfo.Name = DataPropertyValueToString(row["COLUMN_NAME"]);
                    // A DBNull description gives a null Label, because the as-cast yields null.
                    varinfo.Label = row["DESCRIPTION"] as string;

                    string formatname = DataPropertyValueToString(row["FORMAT_NAME"]);
                    string formatlength = DataPropertyValueToString(row["FORMAT_LENGTH"]);
                    string decimallength = DataPropertyValueToString(row["FORMAT_DECIMAL"]);

                    // DataPropertyValueToString blanks zeros. For example, DATE with 9 and 0 gives
                    // "DATE9.", an empty name with 8 and 2 gives "8.2", and all-zero values give
                    // ".".
                    varinfo.Format = formatname + formatlength + "." + decimallength;

                    object datatype = row["DATA_TYPE"];

                    // A DBNull type is Missing, a value of 5 is Numeric, and any other value is
                    // Character.
                    if (datatype.GetType() == typeof(DBNull))
                    {
                        varinfo.Type = SASVariableType.Missing;
                    }
                    else
                    {
                        if ((int)datatype == 5)
                        {
                            varinfo.Type = SASVariableType.Numeric;
                        }
                        else
                        {
                            varinfo.Type = SASVariableType.Character;
                        }
                    }

                    if (varinfo.Type == SASVariableType.Character)
                    {
                        varinfo.SAS_CHARACTER_OCTET_LENGTH = (long)row["CHARACTER_OCTET_LENGTH"];
                    }
                    else
                    {
                        // Non-character variables get an octet length of 8 instead of the provider
                        // value.
                        varinfo.SAS_CHARACTER_OCTET_LENGTH = 8;
                    }

                    varinfo.SAS_FORMAT_NAME = DataPropertyValueToString(row["FORMAT_NAME"]);
                    // These direct casts need the provider to supply exactly short or long. DBNull
                    // or another type throws and ends the loop, leaving only the variables read so
                    // far.
                    varinfo.SAS_FORMAT_LENGTH = (short)row["FORMAT_LENGTH"];
                    varinfo.SAS_FORMAT_DECIMAL = (short)row["FORMAT_DECIMAL"];

                    varinfo.SAS_INFORMAT_NAME = DataPropertyValueToString(row["INFORMAT_NAME"]);
                    varinfo.SAS_INFORMAT_LENGTH = (short)row["INFORMAT_LENGTH"];
                    varinfo.SAS_INFORMAT_DECIMAL = (short)row["INFORMAT_DECIMAL"];
                    varinfo.SAS_ORDINAL_POSITION = (long)row["ORDINAL_POSITION"];

                    // A repeated column name overwrites the earlier entry.
                    res[varinfo.Name] = varinfo;
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Metadata for one variable, filled either from the provider's column schema or from an
        /// XPT NAMESTR record. It travels in the Hashtable and in column ExtendedProperties.
        /// </summary>
        [Serializable]
        public class DataTableVarProperties
        {
            public string Label { get; set; }
            public string Format { get; set; }
            public string Name { get; set; }
            public SASVariableType Type { get; set; }

            // SAS Properties
            public string SAS_FORMAT_NAME { get; set; }
            public short SAS_FORMAT_LENGTH { get; set; }
            public short SAS_FORMAT_DECIMAL { get; set; }
            public string SAS_INFORMAT_NAME { get; set; }
            public short SAS_INFORMAT_LENGTH { get; set; }
            public short SAS_INFORMAT_DECIMAL { get; set; }
            public long SAS_ORDINAL_POSITION { get; set; }
            public long SAS_CHARACTER_OCTET_LENGTH { get; set; }

            /// <summary>
            /// Built on demand from the three informat fields. For example, DATE, 9, 0 gives
            /// "DATE9."; an empty name with 8 and 2 gives "8.2"; an empty name with 8 and 0 gives
            /// "8.0"; a length of 0 gives the name alone.
            /// </summary>
            public string Informat
            {
                get
                {
                    string informat = SAS_INFORMAT_NAME;
                    if (SAS_INFORMAT_LENGTH > 0)
                    {
                        informat += SAS_INFORMAT_LENGTH.ToString() + ".";
                        if (string.IsNullOrWhiteSpace(SAS_INFORMAT_NAME) || SAS_INFORMAT_DECIMAL > 0)
                        {
                            informat += SAS_INFORMAT_DECIMAL.ToString();
                        }
                    }
                    return informat;
                }
            }
        }

        /// <summary>
        /// One property for each column of the OLE DB Tables schema rowset. GetDatasetProperties
        /// fills it from the first matching row.
        /// </summary>
        public class OleDbSchemaTableInfo
        {
            public string TABLE_CATALOG { get; set; }
            public string TABLE_SCHEMA { get; set; }
            public string TABLE_NAME { get; set; }
            public string TABLE_TYPE { get; set; }
            public Guid TABLE_GUID { get; set; }
            public string DESCRIPTION { get; set; }
            public string TABLE_PROPID { get; set; }
            public DateTime DATE_CREATED { get; set; }
            public DateTime DATE_MODIFIED { get; set; }
            public long LOGICAL_RECORD_COUNT { get; set; }
            public long PHYSICAL_RECORD_COUNT { get; set; }
            public int RECORD_LENGTH { get; set; }
            public string COMPRESSED { get; set; }
            public bool INDEXED { get; set; }
            public string SAS_DATASET_TYPE { get; set; }
            public string SAS_DATASET_LABEL { get; set; }
            public int SAS_DATASET_ENCODING { get; set; }
            public int SAS_DATASET_WINDOWS_CODEPAGE { get; set; }
        }

        /// <summary>
        /// The variable type as kept in DataTableVarProperties; Missing means the provider gave no
        /// type or the XPT code was neither numeric nor string.
        /// </summary>
        public enum SASVariableType
        {
            Missing,
            Numeric,
            Character
        }

        internal enum TypeOfProperties
        {
            Name_Label,
            Name_Label_Type
        }

        /// <summary>
        /// Matches the type code at the start of an XPT NAMESTR record. Only Numeric and String
        /// give a column a typed DataType.
        /// </summary>
        public enum VariableType : short
        {
            Missing = 0,
            Numeric = 1,
            String = 2,
            Boolean = 3,
            Group = 4,
            Derived = 5
        }

        /// <summary>
        /// Visual properties of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string[] GetDataLabel(string dsetpath)
        {
            // Label of each variable, in provider order; errors are shown as an info message.
            return GetDataProperties(dsetpath, DataProperties.label);
        }

        /// <summary>
        /// Visual properties of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string[] GetDataLabel(string dsetpath, out string message)
        {
            // Same as above, but the error text comes back to the caller and nothing is shown.
            return GetDataProperties(dsetpath, DataProperties.label, out message);
        }

        /// <summary>
        /// Visual properties of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string[] GetDataFormats(string dsetpath)
        {
            // Composed format string of each variable, in provider order.
            return GetDataProperties(dsetpath, DataProperties.format);
        }

        /// <summary>
        /// Selects which column property GetDataProperties returns. The format value is composed
        /// from several fields, and each other value names one schema column.
        /// </summary>
        public enum DataProperties
        {
            label = 0,
            format = 1,
            format_name = 2,
            format_length = 3,
            format_decimal = 4,
            informat_name = 5,
            informat_length = 6,
            informat_decimal = 7,
            numeric_precision = 8,
            data_type = 9,
        }

        /// <summary>
        /// Visual properties of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string[] GetDataProperties(string dsetpath, DataProperties dataproperty)
        {
            string errormessage;
            string[] returnvalues = GetDataProperties(dsetpath, dataproperty, out errormessage);

            if (!string.IsNullOrEmpty(errormessage))
            {
                // Errors are shown to the user here instead of being passed back.
                Message.InfoMessage(errormessage);
            }

            return returnvalues;
        }

        /// <summary>
        /// Visual properties of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string[] GetDataProperties(string dsetpath, DataProperties dataproperty, out string message)
        {
            // An empty array is the result of every failure, so callers can test Length instead of
            // checking for null.
            string[] returnvalues = new string[0];

            message = string.Empty;

            FileInfo file = new FileInfo(dsetpath);
            if (!file.Exists)
            {
                message = "Please select a valid dataset";
                return returnvalues;
            }

            ADODB.Connection conn = null;
            string tablname = null;

            try
            {
                conn = new ADODB.Connection();

                if (file.FullName.EndsWith(".xpt"))
                {
                    // This uses ADODB rather than System.Data.OleDb, with the same provider and
                    // the same file-or-folder data source rule.
                    conn.Open("Provider= sas.LocalProvider.1; Data Source=" + dsetpath + "; SAS File Format = XPT", "", "", -1);
                    tablname = file.Name.ToLower().Replace(".xpt", string.Empty).ToUpper();
                }
                else if (file.FullName.EndsWith(".sas7bdat"))
                {
                    conn.Open("Provider=sas.LocalProvider.1;Data Source=" + file.DirectoryName, "", "", -1);
                    tablname = file.Name.ToLower().Replace(".sas7bdat", string.Empty).ToUpper();
                }
            }
            catch (Exception)
            {
                // A failed open returns the empty array with an empty message, so the failure is
                // not reported.
                return returnvalues;
            }

            // The Columns schema recordset, restricted to this table name, has one row per
            // variable; one string is produced per row.
            ADODB.Recordset varprop_rs = conn.OpenSchema(ADODB.SchemaEnum.adSchemaColumns, new object[] { null, null, tablname }, System.Type.Missing);

            StringCollection sc = new StringCollection();

            string fieldname = null;

            // The format value has no single field; it is composed inside the loop, so its
            // fieldname stays null.
            if (dataproperty == DataProperties.format_decimal)
            {
                fieldname = "FORMAT_DECIMAL";
            }
            else if (dataproperty == DataProperties.format_length)
            {
                fieldname = "FORMAT_LENGTH";
            }
            else if (dataproperty == DataProperties.format_name)
            {
                fieldname = "FORMAT_NAME";
            }
            else if (dataproperty == DataProperties.informat_decimal)
            {
                fieldname = "INFORMAT_DECIMAL";
            }
            else if (dataproperty == DataProperties.informat_length)
            {
                fieldname = "INFORMAT_LENGTH";
            }
            else if (dataproperty == DataProperties.informat_name)
            {
                fieldname = "INFORMAT_NAME";
            }
            else if (dataproperty == DataProperties.label)
            {
                fieldname = "DESCRIPTION";
            }
            else if (dataproperty == DataProperties.numeric_precision)
            {
                fieldname = "NUMERIC_PRECISION";
            }
            else if (dataproperty == DataProperties.data_type)
            {
                fieldname = "DATA_TYPE";
            }

            while (!varprop_rs.EOF)
            {
                string val = string.Empty;

                if (dataproperty == DataProperties.format)
                {
                    string formatname = DataPropertyValueToString(varprop_rs.Fields["FORMAT_NAME"].Value);
                    string formatlength = DataPropertyValueToString(varprop_rs.Fields["FORMAT_LENGTH"].Value);
                    string decimallength = DataPropertyValueToString(varprop_rs.Fields["FORMAT_DECIMAL"].Value);

                    // Same composition as in the connection overload; for example, DATE, 9, 2
                    // gives "DATE9.2".
                    val = formatname + formatlength + "." + decimallength;
                    try
                    {
                        // When no format pieces exist, the data type is 129 and the column size is
                        // positive, the format falls back to the column width; for example, a size
                        // of 20 gives "$20.". Cast failures are ignored, and the "." result is
                        // kept.
                        if (val.Trim().Equals(".") && (int)varprop_rs.Fields["DATA_TYPE"].Value == 129 && (double)varprop_rs.Fields["COLUMN_SIZE"].Value > 0)
                        {
                            val = "$" + ((double)varprop_rs.Fields["COLUMN_SIZE"].Value).ToString() + ".";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // DBNull and null both give an empty string, so the array keeps one entry per
                    // variable even when a value is missing.
                    object o = varprop_rs.Fields[fieldname].Value;
                    if (o != null && o != DBNull.Value)
                    {
                        val = o.ToString();
                    }
                }

                sc.Add(val);
                varprop_rs.MoveNext();
            }

            returnvalues = new string[sc.Count];

            sc.CopyTo(returnvalues, 0);

            return returnvalues;
        }

        /// <summary>
        /// Label of a SAS dataset.
        /// </summary>
        /// <param name="dsetpath"></param>
        /// <returns></returns>
        public static string GetDatasetLabel(string dsetpath, out string message)
        {
            string returnvalue = string.Empty;

            message = string.Empty;

            FileInfo file = new FileInfo(dsetpath);
            if (!file.Exists)
            {
                message = "Please select a valid dataset";
                return returnvalue;
            }

            ADODB.Connection conn = null;
            string tablname = null;

            try
            {
                conn = new ADODB.Connection();

                if (file.FullName.EndsWith(".xpt"))
                {
                    conn.Open("Provider= sas.LocalProvider.1; Data Source=" + dsetpath + "; SAS File Format = XPT", "", "", -1);
                    tablname = file.Name.ToLower().Replace(".xpt", string.Empty).ToUpper();
                }
                else if (file.FullName.EndsWith(".sas7bdat"))
                {
                    conn.Open("Provider=sas.LocalProvider.1;Data Source=" + file.DirectoryName, "", "", -1);
                    tablname = file.Name.ToLower().Replace(".sas7bdat", string.Empty).ToUpper();
                }
            }
            catch (Exception)
            {
                return returnvalue;
            }

            // The Tables schema recordset is restricted by table name and by the TABLE type.
            ADODB.Recordset varprop_rs = conn.OpenSchema(ADODB.SchemaEnum.adSchemaTables, new object[] { null, null, tablname, "TABLE" }, System.Reflection.Missing.Value);

            while (!varprop_rs.EOF)
            {
                string val = string.Empty;

                object o = varprop_rs.Fields["DESCRIPTION"].Value;
                if (o != null && o != DBNull.Value)
                {
                    val = o.ToString();
                }

                // Each row overwrites the result, so the description of the last matching row
                // wins; with no rows the label stays empty.
                returnvalue = val;
                varprop_rs.MoveNext();
            }

            return returnvalue;
        }

        /// <summary>
        /// Turns null and DBNull into an empty string and also blanks the text "0". This removes
        /// zero lengths and decimals from format strings: for example, 0 and 0 turn "8" + "." + ""
        /// into "." rather than "0.0".
        /// </summary>
        private static string DataPropertyValueToString(object val)
        {
            string returnval = string.Empty;
            if (val != null && val != DBNull.Value)
            {
                returnval = val.ToString();
            }

            if (returnval == "0")
            {
                returnval = "";
            }
            return returnval;
        }

        /// <summary>
        /// Export the data properties from SAS to a xml file.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="xmlpath"></param>
        public static void ExportDataSetPropertiesFromSASAsXml(string datapath, string xmlpath, string defaultsaspath = "")
        {
            DataTable varinfoDT = null;

            // Is a dataset path or a folder path.
            if (File.Exists(datapath))
            {
                // An existing file is described alone; an existing folder below has all of its
                // datasets described.
                varinfoDT = GetDataSetPropertiesFromSAS(datapath, defaultsaspath);
            }
            else if (Directory.Exists(datapath))
            {
                varinfoDT = GetDataPropertiesFromSAS(datapath, "", defaultsaspath);
            }
            else
            {
                Message.InfoMessage(string.Format("The data path '{0}' doesn't exist and cannot be exported as Xml", datapath));
            }

            if (varinfoDT == null)
            {
                return;
            }

            // The schema is written with the data, so reading the file back with ReadXml restores
            // the column types.
            varinfoDT.WriteXml(xmlpath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Returns a non generic datatable containing all the descriptors of a dataset. Most important information stored in the column Caption.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public static DataTable GetDataSetPropertiesFromSAS(string datapath, string defaultsaspath = "")
        {
            FileInfo fi = new FileInfo(datapath);
            if (!fi.Exists)
            {
                Message.InfoMessage(string.Format("Cannot read dataset '{0}' because it doesn't exist.", datapath));
                return null;
            }
            // The folder becomes the library, and the file name without extension becomes the
            // member filter; for example, dm.sas7bdat gives member "dm".
            return GetDataPropertiesFromSAS(fi.DirectoryName, Path.GetFileNameWithoutExtension(fi.Name), defaultsaspath);
        }

        /// <summary>
        /// Returns a non generic datatable containing all the descriptors of a folder. Most important information stored in the column Caption.
        /// </summary>
        /// <param name="datafolder"></param>
        /// <returns></returns>
        public static DataTable GetDataPropertiesFromSAS(string datafolder, string dataset = "", string defaultsaspath = "")
        {
            DirectoryInfo di = new DirectoryInfo(datafolder);
            if (!di.Exists)
            {
                Message.InfoMessage(string.Format("Cannot read data in folder '{0}' because it doesn't exist.", datafolder));
                return null;
            }

            // The generated program starts with a SAS comment that carries the current time.
            string sascode = "* Temporary program created by ClinXPORT on " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ".;";

            // Library "data" points at the folder being described, and library "out" at the user's
            // temp folder, where the result dataset is written.
            sascode += "\nLIBNAME data \"" + datafolder + "\";";
            sascode += "\nLIBNAME out \"" + Path.GetTempPath() + "\";";

            sascode += "\ndata out.clxdatadesc;";
            // sashelp.vcolumn has one row per variable of every assigned library; the where clause
            // keeps only the DATA library.
            sascode += "\n  set sashelp.vcolumn;";
            sascode += "\n  where upcase(libname)='DATA'";

            if (!string.IsNullOrEmpty(dataset))
            {
                // Single quotes are doubled so the member name stays inside the SAS string
                // literal; for example, a'b becomes 'A''B'.
                sascode += " and upcase(memname)='" + dataset.ToUpper().Replace("'", "''") + "'";
            }

            sascode += ";";
            sascode += "\n  drop libname;";
            sascode += "\nrun;";

            string programpath = CsSASOpen.CreateTempProgram(sascode, "SAS_temp.sas");

            if (File.Exists(programpath))
            {
                // The run's return value is not checked; the existence test of the output dataset
                // below decides success.
                CsSASOpen.ExecuteProgInBatch(programpath, "", defaultsaspath, true, true);
            }
            else
            {
                Message.InfoMessage(string.Format("Cannot create a temporary SAS program to read data properties in folder '{0}'.", datafolder));
                return null;
            }

            // SAS programs leave the temporary files created - this is just a fix for that.
            if (File.Exists(programpath))
            {
                File.Delete(programpath);
            }

            // This file name is out.clxdatadesc from the program, written in the temp folder by
            // SAS.
            string dsetpath = Path.Combine(Path.GetTempPath(), "clxdatadesc.sas7bdat");

            if (!File.Exists(dsetpath))
            {
                Message.InfoMessage(string.Format("Cannot find temporary dataset '{0}' to read data properties in folder '{1}'.", dsetpath, datafolder));
                return null;
            }

            // The one-argument SASDataset shows its own error dialog and may return null, which is
            // passed on.
            DataTable desct = SASDataset(dsetpath);

            // The temporary dataset is deleted after loading, so a later call cannot read stale
            // descriptions.
            File.Delete(dsetpath);

            return desct;
        }

        /// <summary>
        /// Convert SAS dataset(s) to XPT. Returns false when a dataset doesn't exist or the conversion failed.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="defaultsaspath"></param>
        /// <param name="xptfiles"></param>
        /// <returns></returns>
        public static bool ConvertDatasetsToXpt(FileInfo[] files, string defaultsaspath, out List<FileInfo> xptfiles)
        {
            StringBuilder sascode = new StringBuilder();

            xptfiles = new List<FileInfo>();

            List<string> xptfilenames = new List<string>();

            // One libname pair and one PROC COPY step are added per file, all in a single program.
            // A missing file returns false before anything runs.
            foreach (FileInfo file in files)
            {
                if (!file.Exists)
                {
                    Message.InfoMessage(string.Format("The file {0} cannot be converted to xpt because it doesn't exist.", file.FullName));
                    return false;
                }

                sascode.AppendLine();
                sascode.AppendLine("libname source \"" + file.DirectoryName + "\";");

                // The member name is the file name without extension; for example, dm.sas7bdat
                // gives dm, written next to it as dm.xpt.
                string fileshortname = file.Name.Substring(0, file.Name.Length - file.Extension.Length);

                string xptfile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".xpt";

                xptfilenames.Add(xptfile);

                sascode.AppendLine("libname xptout xport \"" + xptfile + "\";");
                sascode.AppendLine("proc copy in=source out=xptout memtype=data;");
                sascode.AppendLine("    select " + fileshortname + ";");
                sascode.AppendLine("run;");
            }

            // An empty array leaves the builder empty, and true is returned without starting SAS.
            if (sascode.Length == 0)
            {
                // When there is no dataset to convert we don't need to run anything and no error is reported.
                return true;
            }

            // Old target files are deleted first, so any .xpt found after the run was written by
            // this run. Delete failures are ignored.
            foreach (string varpath in xptfilenames)
            {
                if (File.Exists(varpath))
                {
                    try
                    {
                        File.Delete(varpath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            string temporarySASProgram = CsSASOpen.CreateTempProgram(sascode.ToString(), "SAS_temp.sas");
            bool batchStarted = CsSASOpen.ExecuteProgInBatch(temporarySASProgram, "", defaultsaspath, false, true);

            // The expected XPT paths are returned even when the batch did not start, so callers
            // must check the result before using them.
            foreach (string varpath in xptfilenames)
            {
                xptfiles.Add(new FileInfo(varpath));
            }

            if (!batchStarted)
            {
                return false;
            }

            // The log path is the program path with its last three characters replaced; for
            // example, SAS_temp.sas gives SAS_temp.log.
            string temporarySASlog = temporarySASProgram.Substring(0, temporarySASProgram.Length - 3) + "log";

            // The word "ERROR:" anywhere in the log counts as a failed conversion. The user may
            // open the log, and false is returned either way.
            if (File.Exists(temporarySASlog) && File.ReadAllText(temporarySASlog).Contains("ERROR:"))
            {
                if (Message.AskYesNo("Errors happened when converting SAS dataset(s) to XPT, do you want to open the SAS log?").Equals(DialogResult.Yes))
                {
                    Process.Start(temporarySASlog);
                }
                return false;
            }

            return true;
        }

        public static string GetLastSASWorkingLibraryPath()
        {
            // SAS work libraries are looked for under "SAS Temporary Files" in the user's temp
            // folder.
            string sastemporaryfolderpath = Path.Combine(Path.GetTempPath(), "SAS Temporary Files");

            DirectoryInfo sastemporaryfolder = new DirectoryInfo(sastemporaryfolderpath);

            if (!sastemporaryfolder.Exists)
            {
                Message.InfoMessage("Cannot find the 'SAS Temporary Files' folder " + sastemporaryfolderpath);
                return null;
            }

            // Work session folders are the subfolders whose names start with an underscore.
            DirectoryInfo[] underscorefolders = sastemporaryfolder.GetDirectories("_*");

            int underscorefolderscount = underscorefolders.Length;

            if (underscorefolderscount.Equals(0))
            {
                Message.InfoMessage("There is no working SAS session in " + sastemporaryfolderpath);
                return null;
            }

            string lastfolder = null;
            DateTime lastdate = new DateTime();

            foreach (DirectoryInfo folder in underscorefolders)
            {
                // The folder with the latest creation time wins; on a tie the first one seen is
                // kept.
                if ((!string.IsNullOrEmpty(lastfolder)) && (folder.CreationTime.CompareTo(lastdate) <= 0))
                {
                    continue;
                }
                lastfolder = folder.FullName;
                lastdate = folder.CreationTime;
            }

            return lastfolder;
        }

        public static void SearchSASHelp(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                Message.InfoMessage("Please enter a query to search on SAS on-line help.");
                return;
            }

            // Runs of spaces are collapsed one step at a time until none are left, then spaces
            // become plus signs; for example, "proc   sort" gives "proc+sort".
            while (query.Contains("  "))
            {
                query = query.Replace("  ", " ");
            }

            query = query.Replace(" ", "+");

            // Process.Start with a URL hands it to the shell, which opens the default browser.
            Process.Start("http://support.sas.com/dsearch?Find=Search&qt=" + query);
        }

        public static void OpenSASOnlineHelp()
        {
            // Opens the SAS documentation index in the default browser through the shell.
            Process.Start("http://support.sas.com/documentation/index.html");
        }

        public static List<DataTable> DataTableFromXPT(string dsetpath)
        {
            // The first 80-byte record must begin with this library header; the two records after
            // it are read without any checks.
            string expectedtext = "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000";
            List<DataTable> DTs = new List<DataTable>();
            using (FileStream reader = File.OpenRead(dsetpath))
            {
                byte[] Buffer = new byte[80];
                ReadRecordAssert(Buffer, reader, expectedtext);
                ReadRecord(Buffer, reader);
                ReadRecord(Buffer, reader);

                bool more;
                // Each call reads one member and leaves the stream at the next member header. A
                // false result means the end of the file was reached.
                do
                {
                    DataTable DT;
                    more = ReadSasDataset(Buffer, reader, out DT);
                    DTs.Add(DT);

                } while (more);
            }

            return DTs;
        }

        private static bool ReadSasDataset(byte[] Buffer, Stream Reader, out DataTable DT)
        {
            // Member header prefix. The three characters that follow it give the size of a NAMESTR
            // record.
            string expectedHdr = "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000";
            string expectedheader = "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000";
            string Namestr_HDR = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000";
            string Observation_HDR = "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000";

            ReadRecord(Buffer, Reader);
            if (!Encoding.UTF8.GetString(Buffer, 0, expectedHdr.Length).Equals(expectedHdr))
            {
                throw new Exception("Invalid member header, expected");
            }

            int Var_descriptor_size;
            // Only NAMESTR sizes of 140 or 136 are accepted; any other size, or digits that do not
            // parse, stop the read.
            if (!int.TryParse(Encoding.UTF8.GetString(Buffer, expectedHdr.Length, 3), out Var_descriptor_size) || (Var_descriptor_size != 140 && Var_descriptor_size != 136))
            {
                throw new Exception("Invalid NAMESTR size");
            }
            // The rest of the record after the size digits must be blanks or zeros.
            AssertPadding(Buffer, 80 - expectedHdr.Length - 3);
            ReadRecordAssert(Buffer, Reader, expectedheader);

            AssertPadding(Buffer, 2);

            DT = new DataTable();

            ReadRecord(Buffer, Reader);
            // The member name sits at bytes 8–15 of the member data record.
            DT.TableName = Encoding.UTF8.GetString(Buffer, 8, 8).Trim();
            // Bytes 24–63 of that record must be padding.
            AssertPadding(Buffer, 24, 40);

            ReadRecord(Buffer, Reader);
            AssertPadding(Buffer, 16, 16);

            ReadRecord(Buffer, Reader);
            if (Encoding.UTF8.GetString(Buffer, 0, Namestr_HDR.Length) != Namestr_HDR)
            {
                throw new Exception("Invalid NAMESTR header");
            }

            int NumberOfVariables;
            // Four characters after the NAMESTR header give the variable count as text; a negative
            // count is refused.
            if (!int.TryParse(Encoding.UTF8.GetString(Buffer, Namestr_HDR.Length, 4), out NumberOfVariables) || NumberOfVariables < 0)
            {
                throw new Exception("Invalid NAMESTR header: Unable to read number of variables in the dataset");
            }

            // The 20 characters after the count must be the digit zero.
            if (Encoding.UTF8.GetString(Buffer, Namestr_HDR.Length + 4, 20) != "00000000000000000000")
            {
                throw new Exception("Invalid NAMESTR header: Expected 0 padding");
            }

            AssertPadding(Buffer, 2);

            byte[] Variable = new byte[Var_descriptor_size];
            int[] lengths = new int[NumberOfVariables];

            for (int ivar = 0; ivar < NumberOfVariables; ivar++)
            {
                // NAMESTR records run back to back and can cross 80-byte record boundaries, so
                // they are read by size rather than as records.
                ReadBuffer(Variable, Reader, Var_descriptor_size);

                // The variable name sits at bytes 8–15 of the NAMESTR and becomes the column name.
                DataColumn DC = DT.Columns.Add(Encoding.UTF8.GetString(Variable, 8, 8).Trim());

                // The type code is a big-endian short at offset 0. Codes other than numeric and
                // string leave the column with its default DataType, and its values are later read
                // as text.
                VariableType sasVarType = (VariableType)ReadShort(Variable, 0);

                if (sasVarType == VariableType.Numeric)
                {
                    DC.DataType = typeof(double);
                }
                else if (sasVarType == VariableType.String)
                {
                    DC.DataType = typeof(string);
                }

                // The length in bytes of the variable's value is a short at offset 4. It must be
                // positive, and it is the width sliced from each observation.
                short variablelength = ReadShort(Variable, 4);
                if (variablelength <= 0)
                {
                    throw new Exception("Invalid NAMESTR: Variable length must be positive");
                }

                // The lengths are kept in column order, because observations are unpacked field by
                // field in that order.
                lengths[ivar] = variablelength;

                // The label is in bytes 16–55. The caption shows it above the name, as for
                // .sas7bdat, or is the name alone.
                string label = Encoding.GetEncoding("ISO-8859-1").GetString(Variable, 16, 40).Trim();
                DC.Caption = label.Length > 0 ? label + "\n(" + DC.ColumnName + ")" : DC.ColumnName;

                // The other NAMESTR fields are kept with the column; SASDataset returns them as the
                // variable properties.
                DataTableVarProperties varinfo = new DataTableVarProperties();
                varinfo.Name = DC.ColumnName;
                varinfo.Label = label;
                varinfo.Type = sasVarType == VariableType.Numeric ? SASVariableType.Numeric : sasVarType == VariableType.String ? SASVariableType.Character : SASVariableType.Missing;
                varinfo.SAS_CHARACTER_OCTET_LENGTH = variablelength;
                // The remaining big-endian shorts and 8-byte names are read at fixed offsets:
                // position 6, format 56–67 and informat 72–83.
                varinfo.SAS_ORDINAL_POSITION = ReadShort(Variable, 6);
                varinfo.SAS_FORMAT_NAME = Encoding.UTF8.GetString(Variable, 56, 8).Trim();
                varinfo.SAS_FORMAT_LENGTH = ReadShort(Variable, 64);
                varinfo.SAS_FORMAT_DECIMAL = ReadShort(Variable, 66);
                varinfo.SAS_INFORMAT_NAME = Encoding.UTF8.GetString(Variable, 72, 8).Trim();
                varinfo.SAS_INFORMAT_LENGTH = ReadShort(Variable, 80);
                varinfo.SAS_INFORMAT_DECIMAL = ReadShort(Variable, 82);
                // Built as in GetDataProperties, so a zero length or decimal disappears from the
                // format.
                varinfo.Format = DataPropertyValueToString(varinfo.SAS_FORMAT_NAME) + DataPropertyValueToString(varinfo.SAS_FORMAT_LENGTH) + "." + DataPropertyValueToString(varinfo.SAS_FORMAT_DECIMAL);
                DC.ExtendedProperties[typeof(DataTableVarProperties)] = varinfo;
            }

            int bytesInVAriableDescription = NumberOfVariables * Var_descriptor_size;
            // The NAMESTR block is padded up to a multiple of 80. For example, 3 variables of 140
            // bytes use 420 bytes; 480 − 420 gives 60 padding bytes.
            int paddingLength = (int)(Math.Ceiling(bytesInVAriableDescription / 80d) * 80 - bytesInVAriableDescription);
            byte[] Padding = new byte[paddingLength];
            ReadBuffer(Padding, Reader, paddingLength);
            AssertPadding(Padding, paddingLength);

            ReadRecordAssert(Buffer, Reader, Observation_HDR);
            AssertPadding(Buffer, 2);

            // The observation data starts right after the OBS header. Its end is either the next
            // member header or the end of the file.
            long DataStart = Reader.Position;
            long DataEnd = Reader.Length;

            // The stream is scanned one record at a time for the next member header. Finding one
            // sets DataEnd to that record's start; otherwise DataEnd stays at the end of the file.
            while (Reader.Position != Reader.Length)
            {
                ReadRecord(Buffer, Reader);
                if (Encoding.UTF8.GetString(Buffer, 0, expectedHdr.Length).Equals(expectedHdr))
                {
                    DataEnd = Reader.Position - 80;
                    break;
                }
            }

            // After the scan, the stream rewinds to the first observation.
            Reader.Position = DataStart;

            int ObservationLength = lengths.Sum();
            // The count is the whole number of observations that fit in the span; for example, 800
            // bytes at 30 bytes each gives 26, and the 20 leftover bytes are padding. A zero total
            // width gives no rows.
            int ObservationCount = ObservationLength > 0 ? (int)((DataEnd - DataStart) / ObservationLength) : 0;

            for (int i = 0; i < ObservationCount; i++)
            {
                // Blanks that pad the last 80-byte record are no observation: an all-blank
                // observation within the last 80 bytes of the span ends the data.
                long ObservationStart = Reader.Position;
                byte[] Observation = new byte[ObservationLength];
                ReadBuffer(Observation, Reader, ObservationLength);
                // The observation is peeked, and the stream rewinds, so the field loop below reads
                // the same bytes again.
                Reader.Position = ObservationStart;
                if (ObservationStart >= DataEnd - 80 && Observation.All(b => b == 0x20))
                {
                    // The count is cut to the rows actually read, because the padding computation
                    // after the loop depends on it.
                    ObservationCount = i;
                    break;
                }

                DataRow DR = DT.NewRow();

                for (int j = 0; j < NumberOfVariables; j++)
                {
                    DataColumn DC = DT.Columns[j];
                    byte[] Value = new byte[lengths[j]];
                    ReadBuffer(Value, Reader, Value.Length);
                    object V;

                    if (DC.DataType == typeof(double))
                    {
                        try
                        {
                            // A SAS missing value (., ._ or .A to .Z) is its code byte followed by
                            // zeros.
                            if ((Value[0] == '.' || Value[0] == '_' || (Value[0] >= 'A' && Value[0] <= 'Z')) && Value.Skip(1).All(b => b == 0))
                            {
                                V = DBNull.Value;
                            }
                            else
                            {
                                // Values shorter than 8 bytes are right-filled with zeros inside
                                // the converter, so truncated numerics still decode.
                                V = ReadDouble_IBMMainframe(Value);
                            }
                            DR[j] = V;
                        }
                        catch
                        {
                            // Any failure while decoding or storing a numeric becomes this
                            // exception and stops the whole read.
                            throw new Exception("Invalid value: Unable to parse floating number");
                        }
                    }
                    else
                    {
                        // Character values are decoded byte for byte (ISO-8859-1) and trailing blanks
                        // are removed. Leading blanks are kept.
                        V = Encoding.GetEncoding("ISO-8859-1").GetString(Value, 0, Value.Length).TrimEnd();
                        // Non-numeric columns store the text; for a column with no DataType set,
                        // this is the default string type.
                        DR[j] = V.ToString();
                    }
                }

                DT.Rows.Add(DR);
            }

            // The padding after the last observation is measured from the rows actually read. For
            // example, 26 rows of 30 bytes use 780 bytes; ceiling to 800 leaves 20 bytes, which
            // must be blanks or zeros.
            ObservationLength = ObservationCount * ObservationLength;
            paddingLength = (int)(Math.Ceiling(ObservationLength / 80d) * 80 - ObservationLength);
            Padding = new byte[paddingLength];
            ReadBuffer(Padding, Reader, paddingLength);
            AssertPadding(Padding, paddingLength);

            // With no following member, the stream must now be at the end of the file, or the read
            // fails; false tells the caller to stop.
            if (DataEnd == Reader.Length)
            {
                if (Reader.Position != Reader.Length)
                {
                    throw new Exception("Completed with errors:  Expected EOF");
                }
                return false;
            }

            // The stream is set back to the next member header, which the next ReadSasDataset call
            // reads first.
            Reader.Position = DataEnd;
            return true;
        }

        private static int ReadRecord(byte[] Buffer, Stream Reader)
        {
            // The result is the count from Stream.Read, which can be below 80 at the end of the
            // stream; the buffer then keeps older bytes.
            return ReadBuffer(Buffer, Reader, 80);
        }

        private static int ReadBuffer(byte[] Buffer, Stream Reader, int Count)
        {
            // This is a single Read call.
            return Reader.Read(Buffer, 0, Count);
        }

        private static void ReadRecordAssert(byte[] Buffer, Stream Reader, string ExpectedValue)
        {
            ReadRecord(Buffer, Reader);
            // The expected text is compared with the start of the record, and everything after it
            // must be padding.
            if (Encoding.UTF8.GetString(Buffer, 0, ExpectedValue.Length) != ExpectedValue)
            {
                throw new Exception("Expected value: " + ExpectedValue);
            }
            AssertPadding(Buffer, 80 - ExpectedValue.Length);
        }

        /// <summary>
        /// Checks that the bytes are blanks or zeros. Without a start index the last bytes of the buffer are checked.
        /// </summary>
        private static void AssertPadding(byte[] Buffer, int Count, int Ind = -1)
        {
            if (Ind == -1)
            {
                // Without an index, the check covers the last Count bytes; for example, Count 2 on
                // an 80-byte buffer checks bytes 78 and 79.
                Ind = Buffer.Length - Count;
            }

            for (int i = Ind; i < Ind + Count; i++)
            {
                if (Buffer[i] != 0 && Buffer[i] != 32)
                {
                    throw new Exception("Invalid padding found");
                }
            }
        }

        private static void ReadDate(byte[] Buffer, int Index, out DateTime Date)
        {
            string datetext = Encoding.UTF8.GetString(Buffer, Index, 16);
            // It expects 16 characters in the exact pattern ddMMMyy:HH:mm:ss with an invariant
            // month name, or it throws.
            if (!DateTime.TryParseExact(datetext, "ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
            {
                throw new Exception("Invalid date format: " + datetext);
            }
        }

        private static short ReadShort(byte[] Buffer, int Ind)
        {
            // The two bytes are reversed before BitConverter, so a big-endian field reads
            // correctly on a little-endian machine; for example, bytes 00 08 give 8.
            return BitConverter.ToInt16(Buffer.Skip(Ind).Take(2).Reverse().ToArray(), 0);
        }

        private static int ReadInt(byte[] Buffer, int Ind)
        {
            // This is the same big-endian to little-endian reversal as ReadShort, over four bytes.
            return BitConverter.ToInt32(Buffer.Skip(Ind).Take(4).Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Converts an IBM mainframe floating number (up to 8 bytes, big endian) to a double.
        /// </summary>
        private static double ReadDouble_IBMMainframe(byte[] Buffer)
        {
            if (Buffer.Length < 8)
            {
                byte[] missingbytes = new byte[8 - Buffer.Length];
                // Short values are padded with trailing zero bytes, which only drops low mantissa
                // precision.
                Buffer = Buffer.Concat(missingbytes).ToArray();
            }

            // After reversal, index 7 holds the first stored byte: the sign bit and the 7-bit
            // exponent.
            byte[] reversed = Buffer.Reverse().ToArray();

            int sign = ((reversed[7] & 0x80) >> 7) == 0 ? 1 : -1;
            int exponent = reversed[7] & 0x7F;
            // The 56-bit mantissa is split into a high 24 bits and a low 32 bits so it fits
            // integer types without overflow.
            int highmantissa = (reversed[6] << 16) + (reversed[5] << 8) + reversed[4];
            uint lowmantissa = ((uint)reversed[3] << 24) + ((uint)reversed[2] << 16) + ((uint)reversed[1] << 8) + reversed[0];

            // The mantissa is a base-16 fraction, with the high part divided by 2^24 and the low
            // part by 2^56. For example, bytes 41 10 00 00 00 00 00 00 give a fraction of 0.0625.
            double mantissa = (uint)highmantissa / 16777216d + lowmantissa / 72057594037927936d;

            if (sign == 1 && exponent == 0 && mantissa == 0)
            {
                return 0;
            }

            // The exponent is a power of 16 with a bias of 64. Continuing the example, exponent
            // 0x41 = 65 gives 0.0625 × 16^1 = 1.
            return sign * mantissa * Math.Pow(16, exponent - 64);
        }
    }
}
