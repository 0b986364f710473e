/*
 * Imports SAS datasets and DataTables into a SQLite database file, and reads SQLite data back into
 * DataTables. The LINQPad paths work in a per-user application-data folder. They fetch and unpack
 * LINQPad there when neither its executable nor its connection file exists, then recreate or empty
 * sas_library.sqlite. For each dataset they build a CREATE TABLE with CreateTABLE, load the rows
 * through SQLiteBulkInsert and finally start LINQPad, whose exit deletes that database. The other
 * import paths write a file of the same name in the temp folder, report into a caller's log list
 * and return the database path, while the query helpers open a new connection per call and report
 * failure through a message, a false result or null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Components;
using System.Data.SQLite;
using ProgressForm;
using System.Linq;
using System.Net;
using System.Diagnostics;

namespace SAS
{
    /// <summary>
    /// This class is used to import SAS datasets and data tables into SQLite databases and open the LINQPad toolbox. 
    /// If LINQPad is not installed a copy of this is downloaded and installed the first time. The 
    /// library contains code to create SQL Lite tables from individual data sets and from a 
    /// whole library folder containing a number of data sets. 
    /// There is also code to execute SQL commands and selects against the SQLite tables and to read
    /// the SQLite tables back into data tables.
    /// </summary>
    public static class CsSQL
    {
        /// <summary>
        /// This function is used to convert a dataset into a SQLite table and open LINQPad. The
        /// table is written to the sas_library.sqlite file which is then opened in LINQPad for inspection.
        /// </summary>
        /// <param name="datasetpath"></param>
        public static void ConvertSASDatasetToSQLiteTableOpenLINQPad(string datasetpath)
        {
            // Imports one SAS dataset file into sas_library.sqlite in the LINQPad folder and opens
            // LINQPad on it. A null or empty path returns before any folder, download or database
            // work. The path is wrapped in a one-element list so the loop below matches the one in
            // the library import.
            if (string.IsNullOrEmpty(datasetpath)) return;
            List<FileInfo> files = new List<FileInfo>();
            files.Add(new FileInfo(datasetpath));

            // LINQPad lives under the roaming application-data folder of the current user. The
            // database, the executable and the downloaded files all share this directory.
            string installpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\LINQPad";
            // The download runs only when both the executable and ConnectionsV2.xml are missing;
            // if either one exists, the folder is taken as already set up.
            if (!File.Exists(installpath + @"\LINQPad.exe") && !File.Exists(installpath + @"\ConnectionsV2.xml"))
            {
                DownloadLINQPad(installpath);
            }


            string SQLitePath = installpath + @"\sas_library.sqlite";
            // Version=3 selects the SQLite 3 file format. The same connection string is reused for
            // every connection opened below.
            string conn = string.Format("Data Source={0};Version=3;", SQLitePath);

            try
            {
                // CreateFile replaces any existing file with an empty database, which removes all
                // earlier tables at once.
                SQLiteConnection.CreateFile(SQLitePath);
            }
            catch (Exception ex)
            {

                // When the file cannot be recreated, the existing database is emptied instead. The
                // names are first read from sqlite_master, then each one is dropped on its own
                // connection, so the reader is closed before any DROP runs.
                var tables = new List<string>();
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                {
                    SQLiteConn.Open();
                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(@"SELECT NAME from sqlite_master", SQLiteConn))
                    {
                        using (SQLiteDataReader reader = SQLiteCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                tables.Add((string)reader["NAME"]);
                            }
                        }
                    }
                }


                foreach (string tn in tables)
                {
                    // QuoteName doubles embedded double quotes, so a name such as a"b becomes
                    // "a""b" and cannot end the identifier early. IF EXISTS lets a name that is
                    // already gone pass without error.
                    string sql = "DROP TABLE IF EXISTS " + QuoteName(tn);

                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                        {
                            SQLiteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }

            // The loop is 1-based and reads files[i - 1], so it visits each file once, in list
            // order.
            for (int i = 1; i <= files.Count; i++)
            {
                FileInfo file = files[i - 1];

                // CsSAS.SASDataset reads the dataset file into a DataTable. A null result skips
                // the file without any message.
                DataTable dt = CsSAS.SASDataset(file.FullName);

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // AcceptChanges commits each row and leaves its RowState as Unchanged. The
                        // insert below reads the current values through ItemArray.
                        row.AcceptChanges();
                    }
                }

                if (dt != null)
                {
                    // The table name is the file name without its extension, e.g. sales.sas7bdat
                    // gives sales.
                    string tablename = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    // CreateTABLE derives the column list and the SQLite types from the
                    // DataTable's column types.
                    string createTABLE = CreateTABLE(tablename, dt);

                    try
                    {
                        using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                        {
                            using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                            {
                                SQLiteConn.Open();
                                SQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If CREATE TABLE fails, the user is told and continue skips the insert
                        // for this file, moving on to the next one.
                        MessageBox.Show("Unable to create SQL table " + tablename + "\n\n" + ex.Message);
                        continue;
                    }

                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        // SQLiteBulkInsert gets the target table here and, below, one parameter
                        // per column in the DataTable's column order. That order has to match
                        // ItemArray, which lists its values in the same column order.
                        SQLiteBulkInsert data = new SQLiteBulkInsert(SQLiteConn, tablename);
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            DataColumn col = dt.Columns[j];
                            string coltype = dt.Columns[j].DataType.ToString();
                            // Column types not listed in the switch, such as System.Byte or
                            // System.Boolean, keep this default of DbType.String.
                            DbType dbcoltype = DbType.String;

                            switch (coltype)
                            {
                                case "System.Int32":
                                    dbcoltype = DbType.Int32;
                                    break;
                                case "System.Int64":
                                    dbcoltype = DbType.Int64;
                                    break;
                                case "System.Int16":
                                    dbcoltype = DbType.Int16;
                                    break;
                                case "System.Decimal":
                                    dbcoltype = DbType.Decimal;
                                    break;
                                case "System.Double":
                                    dbcoltype = DbType.Double;
                                    break;
                                case "System.DateTime":
                                    dbcoltype = DbType.DateTime;
                                    break;
                                case "System.String":
                                    dbcoltype = DbType.String;
                                    break;
                            }

                            data.AddParameter(col.ColumnName, dbcoltype);
                        }

                        try
                        {
                            // Rows are passed one at a time as object arrays, and Flush is called
                            // once after the last row.
                            for (int r = 0; r < dt.Rows.Count; r++)
                            {
                                data.Insert(dt.Rows[r].ItemArray);
                            }
                            data.Flush();
                        }
                        catch (Exception ex)
                        {
                            // An exception from any Insert or from Flush ends the row loop for
                            // this table and shows the message. The outer loop then goes on to the
                            // next file.
                            MessageBox.Show("Error inserting data row into SQL table " + tablename + ex.Message);
                        }
                    }
                }
            }

            // LaunchLINQPad starts LINQPad once every file has been processed. Its exit handler
            // deletes this database file.
            LaunchLINQPad(installpath);
        }

        /// <summary>
        /// This function is used to convert a sas dataset folder into a SQLite database and 
        /// open the sqlite database in LINQPad. All *.sas7bdat tables
        /// present in the selected folder are migrated to the sas_library.sqlite file which
        /// is then opened in LINQPad for inspection.
        /// </summary>
        /// <param name="initialfolder"></param>
        public static void ConvertSasLibraryToSQLiteDatabaseOpenLINQPad(string initialfolder = "")
        {
            // Imports every *.sas7bdat file of a folder chosen by the user into sas_library.sqlite
            // and opens LINQPad. After the file list is built, the steps match the single-dataset
            // import, with one table per file. The default empty initialfolder leaves the dialog's
            // starting path unset.
            FolderBrowserDialogPathEntry dp = new FolderBrowserDialogPathEntry();
            dp.ShowNewFolderButton = false;
            dp.Description = "Select the SAS data library";

            // initialfolder is used as the starting path only when it is non-empty and the folder
            // exists.
            if (initialfolder.Length > 0 && Directory.Exists(initialfolder))
            {
                dp.SelectedPath = initialfolder;
            }

            // Cancelling or closing the dialog returns without touching LINQPad or the database.
            if (dp.ShowDialog() != DialogResult.OK) return;

            DirectoryInfo dir = new DirectoryInfo(dp.SelectedPath);

            // The selected path is checked again, because EnumerateFiles throws on a folder that
            // does not exist.
            if (!dir.Exists)
            {
                Message.InfoMessage("The selected folder doesn't exist.");
                return;
            }

            // EnumerateFiles with only a pattern searches the top folder alone, so datasets in
            // subfolders are not included.
            List<FileInfo> files = dir.EnumerateFiles("*.sas7bdat").ToList();

            // With no matching files, the user is told, and nothing is downloaded or written.
            if (files.Count == 0)
            {
                Message.InfoMessage("There is no files with extension *.sas7bdat in the folder '" + dp.SelectedPath + "'.");
                return;
            }

            string installpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\LINQPad";
            // This is the same download test as in the single-dataset import: only when both files
            // are missing is LINQPad fetched.
            if (!File.Exists(installpath + @"\LINQPad.exe") && !File.Exists(installpath + @"\ConnectionsV2.xml"))
            {
                DownloadLINQPad(installpath);
            }


            string SQLitePath = installpath + @"\sas_library.sqlite";
            string conn = string.Format("Data Source={0};Version=3;", SQLitePath);

            try
            {
                // As in the single-dataset import, a new empty database is created, or the old one
                // is emptied table by table when that fails.
                SQLiteConnection.CreateFile(SQLitePath);
            }
            catch (Exception ex)
            {

                var tables = new List<string>();
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                {
                    SQLiteConn.Open();
                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(@"SELECT NAME from sqlite_master", SQLiteConn))
                    {
                        using (SQLiteDataReader reader = SQLiteCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                tables.Add((string)reader["NAME"]);
                            }
                        }
                    }
                }


                foreach (string tn in tables)
                {
                    // Every name read from sqlite_master is passed, quoted, to DROP TABLE IF
                    // EXISTS on a new connection.
                    string sql = "DROP TABLE IF EXISTS " + QuoteName(tn);

                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                        {
                            SQLiteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }

            for (int i = 1; i <= files.Count; i++)
            {
                FileInfo file = files[i - 1];

                // Each dataset is read fully into memory as a DataTable before its table is
                // created.
                DataTable dt = CsSAS.SASDataset(file.FullName);

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        row.AcceptChanges();
                    }
                }

                if (dt != null)
                {
                    // The table name is the file name minus .sas7bdat, e.g. visits.sas7bdat gives
                    // visits.
                    string tablename = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    string createTABLE = CreateTABLE(tablename, dt);

                    try
                    {
                        using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                        {
                            using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                            {
                                SQLiteConn.Open();
                                SQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to create SQL table " + tablename + "\n\n" + ex.Message);
                        // A failed CREATE TABLE shows a message and skips this dataset's rows. The
                        // next file is still processed.
                        continue;
                    }

                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        // Parameters are added in DataTable column order so that each row's
                        // ItemArray lines up with them.
                        SQLiteBulkInsert data = new SQLiteBulkInsert(SQLiteConn, tablename);
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            DataColumn col = dt.Columns[j];
                            string coltype = dt.Columns[j].DataType.ToString();
                            // Types not matched by the switch fall back to DbType.String.
                            DbType dbcoltype = DbType.String;

                            switch (coltype)
                            {
                                case "System.Int32":
                                    dbcoltype = DbType.Int32;
                                    break;
                                case "System.Int64":
                                    dbcoltype = DbType.Int64;
                                    break;
                                case "System.Int16":
                                    dbcoltype = DbType.Int16;
                                    break;
                                case "System.Decimal":
                                    dbcoltype = DbType.Decimal;
                                    break;
                                case "System.Double":
                                    dbcoltype = DbType.Double;
                                    break;
                                case "System.DateTime":
                                    dbcoltype = DbType.DateTime;
                                    break;
                                case "System.String":
                                    dbcoltype = DbType.String;
                                    break;
                            }

                            data.AddParameter(col.ColumnName, dbcoltype);
                        }

                        try
                        {
                            // All rows go through Insert, followed by a single Flush.
                            for (int r = 0; r < dt.Rows.Count; r++)
                            {
                                data.Insert(dt.Rows[r].ItemArray);
                            }
                            data.Flush();
                        }
                        catch (Exception ex)
                        {
                            // A failure shows one message and ends the row loop for this table.
                            // The remaining datasets are still imported.
                            MessageBox.Show("Error inserting data row into SQL table " + tablename + ex.Message);
                        }
                    }
                }
            }

            // LINQPad is opened on the database once every dataset has been handled.
            LaunchLINQPad(installpath);
        }

        /// <summary>
        /// This function is used to convert a data table into a table of the sas_library.sqlite
        /// database in the temporary folder. The path of the SQLite database is returned, or null
        /// when the table already exists and may not be overwritten.
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="CreateNewFile"></param>
        /// <param name="OverwriteTables"></param>
        /// <param name="LogLines"></param>
        public static string ConvertDatatableToSQLiteTable(DataTable Table, bool CreateNewFile, bool OverwriteTables, ref List<string> LogLines)
        {
            // Writes one DataTable into sas_library.sqlite in the temp folder and returns the
            // database path, or null when CREATE TABLE fails and OverwriteTables is false. With
            // CreateNewFile true it starts from an empty database; with false it adds to whatever
            // the file already holds. LogLines receives a line for each outcome.
            string installpath = Path.GetTempPath();

            // GetTempPath ends with a directory separator, so the file name is appended without
            // adding one.
            string SQLitePath = installpath + @"sas_library.sqlite";
            string conn = string.Format("Data Source={0};Version=3;", SQLitePath);

            if (CreateNewFile)
            {
                try
                {
                    // CreateFile gives an empty database. If it throws, the existing tables are
                    // dropped one by one instead, as in the LINQPad imports.
                    SQLiteConnection.CreateFile(SQLitePath);
                }
                catch (Exception ex)
                {

                    var tables = new List<string>();
                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(@"SELECT NAME from sqlite_master", SQLiteConn))
                        {
                            using (SQLiteDataReader reader = SQLiteCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    tables.Add((string)reader["NAME"]);
                                }
                            }
                        }
                    }


                    foreach (string tn in tables)
                    {
                        string sql = "DROP TABLE IF EXISTS " + QuoteName(tn);

                        using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                        {
                            SQLiteConn.Open();
                            using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                            {
                                SQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

            // A null Table skips both creation and insert, and the database path is still
            // returned.
            if (Table != null)
            {
                foreach (DataRow row in Table.Rows)
                {
                    row.AcceptChanges();
                }
            }

            if (Table != null)
            {
                // The SQLite table takes the DataTable's TableName.
                string tablename = Table.TableName;
                string createTABLE = CreateTABLE(tablename, Table);

                try
                {
                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                        {
                            SQLiteConn.Open();
                            SQLiteCommand.ExecuteNonQuery();
                            // The success line is logged only after ExecuteNonQuery has returned.
                            LogLines.Add("'" + tablename + "' successfully imported.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any CREATE TABLE failure arrives here, not only a clash with an existing
                    // table. Without OverwriteTables the failure is logged and null is returned,
                    // with no rows written.
                    if (!OverwriteTables)
                    {
                        LogLines.Add("Unable to create SQL table " + tablename + "\n\n" + ex.Message);
                        return null;
                    }

                    //Try deleting the table
                    string sql = "DROP TABLE IF EXISTS " + QuoteName(tablename);

                    // The DROP and the second CREATE TABLE are not wrapped in a try, so an error
                    // from either one propagates to the caller.
                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                        {
                            SQLiteCommand.ExecuteNonQuery();
                        }
                    }


                    // The table is recreated empty from the same statement, so the insert below
                    // fully replaces the old rows.
                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                        {
                            SQLiteConn.Open();
                            SQLiteCommand.ExecuteNonQuery();
                            LogLines.Add("'" + tablename + "' successfully replaced.");
                        }
                    }
                }

                using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                {
                    SQLiteConn.Open();
                    // Parameters follow Table's column order so that the ItemArray values line up
                    // with them.
                    SQLiteBulkInsert data = new SQLiteBulkInsert(SQLiteConn, tablename);
                    for (int j = 0; j < Table.Columns.Count; j++)
                    {
                        DataColumn col = Table.Columns[j];
                        string coltype = Table.Columns[j].DataType.ToString();
                        // Column types not listed in the switch keep DbType.String.
                        DbType dbcoltype = DbType.String;

                        switch (coltype)
                        {
                            case "System.Int32":
                                dbcoltype = DbType.Int32;
                                break;
                            case "System.Int64":
                                dbcoltype = DbType.Int64;
                                break;
                            case "System.Int16":
                                dbcoltype = DbType.Int16;
                                break;
                            case "System.Decimal":
                                dbcoltype = DbType.Decimal;
                                break;
                            case "System.Double":
                                dbcoltype = DbType.Double;
                                break;
                            case "System.DateTime":
                                dbcoltype = DbType.DateTime;
                                break;
                            case "System.String":
                                dbcoltype = DbType.String;
                                break;
                        }

                        data.AddParameter(col.ColumnName, dbcoltype);
                    }

                    try
                    {
                        // Rows are inserted in table order and flushed once at the end.
                        for (int r = 0; r < Table.Rows.Count; r++)
                        {
                            data.Insert(Table.Rows[r].ItemArray);
                        }
                        data.Flush();
                    }
                    catch (Exception ex)
                    {
                        // Insert errors are logged, not thrown, and execution continues to the
                        // return.
                        LogLines.Add("Error inserting data row into SQL table " + tablename + ex.Message);
                    }
                }
            }
            // The path is returned even when an insert error was logged.
            return SQLitePath;
        }

        /// <summary>
        /// This function is used to convert an array of sas datset files into tables of the
        /// sas_library.sqlite database in the temporary folder. The path of the SQLite database
        /// is returned.
        /// </summary>
        /// <param name="datasetpaths"></param>
        /// <param name="CreateNewFile"></param>
        /// <param name="OverwriteTables"></param>
        /// <param name="LogLines"></param>
        public static string ConvertSASDatasetToSQLiteTable(string[] datasetpaths, bool CreateNewFile, bool OverwriteTables, ref List<string> LogLines)
        {
            // Imports several SAS dataset files into sas_library.sqlite in the temp folder and
            // returns its path. Null or empty entries are skipped. Each file gets a table named
            // after it, and when creation fails, OverwriteTables decides between logging and
            // skipping, or dropping and recreating the table.
            List<FileInfo> files = new List<FileInfo>();

            foreach (string fil in datasetpaths)
            {
                if (!string.IsNullOrEmpty(fil))
                    files.Add(new FileInfo(fil));
            }

            // This is the same temp-folder database as in ConvertDatatableToSQLiteTable, so calls
            // with CreateNewFile false add tables to what earlier calls wrote.
            string installpath = Path.GetTempPath();

            string SQLitePath = installpath + @"sas_library.sqlite";
            string conn = string.Format("Data Source={0};Version=3;", SQLitePath);

            if (CreateNewFile)
            {
                try
                {
                    // With CreateNewFile true the database is emptied first. With false, existing
                    // tables are kept, and a file with the same name then meets a failing CREATE
                    // TABLE.
                    SQLiteConnection.CreateFile(SQLitePath);
                }
                catch (Exception ex)
                {

                    var tables = new List<string>();
                    using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                    {
                        SQLiteConn.Open();
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(@"SELECT NAME from sqlite_master", SQLiteConn))
                        {
                            using (SQLiteDataReader reader = SQLiteCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    tables.Add((string)reader["NAME"]);
                                }
                            }
                        }
                    }


                    foreach (string tn in tables)
                    {
                        string sql = "DROP TABLE IF EXISTS " + QuoteName(tn);

                        using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                        {
                            SQLiteConn.Open();
                            using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                            {
                                SQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

            for (int i = 1; i <= files.Count; i++)
            {
                FileInfo file = files[i - 1];

                // A dataset that reads as null is skipped with no log line.
                DataTable dt = CsSAS.SASDataset(file.FullName);

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        row.AcceptChanges();
                    }

                    if (dt != null)
                    {
                        // The table name is the file name without its extension, e.g.
                        // C:\data\adsl.sas7bdat gives adsl.
                        string tablename = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                        string createTABLE = CreateTABLE(tablename, dt);

                        try
                        {
                            using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                            {
                                using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                                {
                                    SQLiteConn.Open();
                                    SQLiteCommand.ExecuteNonQuery();
                                    LogLines.Add("'" + tablename + "' successfully imported.");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Without OverwriteTables, a failed create is logged and continue
                            // moves to the next file, leaving the existing table and its rows as
                            // they were.
                            if (!OverwriteTables)
                            {
                                LogLines.Add("Unable to create SQL table " + tablename + "\n\n" + ex.Message);
                                continue;
                            }

                            //Try deleting the table
                            string sql = "DROP TABLE IF EXISTS " + QuoteName(tablename);

                            // With OverwriteTables the existing table is dropped and recreated. An
                            // exception from these two steps is not caught, so it ends the whole
                            // call and the later files are not processed.
                            using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                            {
                                SQLiteConn.Open();
                                using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sql, SQLiteConn))
                                {
                                    SQLiteCommand.ExecuteNonQuery();
                                }
                            }


                            using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                            {
                                using (SQLiteCommand SQLiteCommand = new SQLiteCommand(createTABLE, SQLiteConn))
                                {
                                    SQLiteConn.Open();
                                    SQLiteCommand.ExecuteNonQuery();
                                    LogLines.Add("'" + tablename + "' successfully replaced.");
                                }
                            }
                        }

                        using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                        {
                            SQLiteConn.Open();
                            // The bulk insert is set up as in the other imports, with one
                            // parameter per column in column order.
                            SQLiteBulkInsert data = new SQLiteBulkInsert(SQLiteConn, tablename);
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                DataColumn col = dt.Columns[j];
                                string coltype = dt.Columns[j].DataType.ToString();
                                // Types not matched by the switch fall back to DbType.String.
                                DbType dbcoltype = DbType.String;

                                switch (coltype)
                                {
                                    case "System.Int32":
                                        dbcoltype = DbType.Int32;
                                        break;
                                    case "System.Int64":
                                        dbcoltype = DbType.Int64;
                                        break;
                                    case "System.Int16":
                                        dbcoltype = DbType.Int16;
                                        break;
                                    case "System.Decimal":
                                        dbcoltype = DbType.Decimal;
                                        break;
                                    case "System.Double":
                                        dbcoltype = DbType.Double;
                                        break;
                                    case "System.DateTime":
                                        dbcoltype = DbType.DateTime;
                                        break;
                                    case "System.String":
                                        dbcoltype = DbType.String;
                                        break;
                                }

                                data.AddParameter(col.ColumnName, dbcoltype);
                            }

                            try
                            {
                                // Rows are inserted in order and flushed once after the loop.
                                for (int r = 0; r < dt.Rows.Count; r++)
                                {
                                    data.Insert(dt.Rows[r].ItemArray);
                                }
                                data.Flush();
                            }
                            catch (Exception ex)
                            {
                                // The insert error is logged, and processing continues with the
                                // next file.
                                LogLines.Add("Error inserting data row into SQL table " + tablename + ex.Message);
                            }
                        }
                    }
                }
            }

            // The path is returned in every case that reaches here, even when no file produced a
            // table.
            return SQLitePath;
        }

        /// <summary>
        /// This function is used to execute SQl update queries in SQlite databases
        /// </summary>
        /// <param name="SQLDatasetPath"></param>
        /// <param name="SQLQuery"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public static bool ExecuteSQL(string SQLDatasetPath, string SQLQuery, ref string Message)
        {
            // Runs one statement that returns no rows, such as UPDATE, DELETE or CREATE, against
            // the database at SQLDatasetPath. It returns true with "Executed successfully." in
            // Message; errors from opening or executing are caught and give false, with the error
            // text in Message.
            string conn = string.Format("Data Source={0};Version=3;", SQLDatasetPath);

            try
            {
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                {
                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(SQLQuery, SQLiteConn))
                    {
                        SQLiteConn.Open();
                        // The affected-row count from ExecuteNonQuery is discarded, so true means
                        // only that no exception was raised.
                        SQLiteCommand.ExecuteNonQuery();
                        Message = "Executed successfully.";
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Message = "Unable to execute SQL query: " + ex.Message + ".";
                return false;
            }
        }

        /// <summary>
        /// This function is used to execute SQl select queries in SQlite databases
        /// </summary>
        /// <param name="SQLDatasetPath"></param>
        /// <param name="SQLQuery"></param>
        /// <param name="Message"></param>
        /// <param name="DataTable"></param>
        /// <returns></returns>
        public static bool ExecuteSelectSQL(string SQLDatasetPath, string SQLQuery, ref string Message, ref DataTable DataTable)
        {
            // Runs a query and hands back its first result table through the DataTable argument.
            // On failure it returns false, sets Message and leaves DataTable as it was passed in.
            string conn = string.Format("Data Source={0};Version=3;", SQLDatasetPath);

            try
            {
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(conn))
                {
                    // The data adapter opens and closes the connection itself during Fill, so no
                    // Open call is needed.
                    SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(SQLQuery, SQLiteConn);
                    DataSet Dataset = new DataSet();
                    // The filled table is named after the query text with its spaces removed, e.g.
                    // select * from t gives select*fromt.
                    dataAdapter.Fill(Dataset, SQLQuery.Replace(" ", ""));
                    Message = "Executed successfully.";
                    DataTable = Dataset.Tables[0];
                    return true;
                }
            }
            catch (Exception ex)
            {
                Message = "Unable to execute SQL query: " + ex.Message + ".";
                return false;
            }
        }

        public static DataSet GetSQLiteTables(string SQLitePath)
        {
            // Reads every table of the database at SQLitePath into one DataSet, with one DataTable
            // per table in name order. Tables that fail to load are left out, so an unreadable
            // database gives an empty DataSet.
            DataSet ds = new DataSet();

            foreach (string tn in GetTables(SQLitePath))
            {
                // Table names from GetTables are quoted before they are spliced into the SELECT.
                DataTable dt = CsSQL.GetDataTable("select * from " + QuoteName(tn), SQLitePath);
                if (dt != null)
                    ds.Tables.Add(dt);
            }
            return ds;
        }

        public static System.Collections.ArrayList GetTables(string SQLitePath)
        {
            // Returns the names of the database's tables as strings, sorted by name. Errors are
            // written to the console, and the list gathered up to that point is returned.
            System.Collections.ArrayList tables = new System.Collections.ArrayList();
            // type = 'table' leaves out indexes, views and triggers. ORDER BY 1 sorts on the first
            // selected column, the name.
            string sql = @"SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1";

            try
            {
                DataTable dt = GetDataTable(sql, SQLitePath);
                // GetDataTable returns null on failure. dt.Rows then throws, and the catch below
                // turns that into an empty list.
                foreach (DataRow rw in dt.Rows)
                {
                    tables.Add(rw.ItemArray[0].ToString());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return tables;
        }

        public static DataTable GetDataTable(string SQL, string SQLitePath)
        {
            // Runs a query and loads all of its rows into a new DataTable. Any error is written to
            // the console and null is returned, so callers must check for null.
            string SQLiteconn = string.Format("Data Source={0};Version=3;", SQLitePath);

            try
            {

                DataTable dt = new DataTable();
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(SQLiteconn))
                {
                    SQLiteConn.Open();

                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(SQL, SQLiteConn))
                    {
                        using (SQLiteDataReader dr = SQLiteCommand.ExecuteReader())
                        {
                            // Load reads the whole result before the reader and the connection are
                            // disposed, so the table stays usable after return.
                            dt.Load(dr);
                            return dt;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public static DataTable GetDataTable(string SQL, string SQLitePath, ref List<string> LogLines)
        {
            // Works like the two-argument overload, but also adds a success or error line to
            // LogLines.
            string SQLiteconn = string.Format("Data Source={0};Version=3;", SQLitePath);

            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(SQLiteconn))
                {
                    SQLiteConn.Open();

                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(SQL, SQLiteConn))
                    {
                        using (SQLiteDataReader dr = SQLiteCommand.ExecuteReader())
                        {
                            dt.Load(dr);
                            LogLines.Add("Query successfully executed.");
                            return dt;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // The exception text is both printed and logged, and the null result tells the
                // caller nothing was loaded.
                LogLines.Add(e.Message);
                return null;
            }
        }

        public static DataTable GetDataTable(string SQL, string datasetname, string SQLitePath)
        {
            // Runs SQL only when datasetname names a table of the database and returns null
            // otherwise. The name lookup is parameterized, so datasetname itself is never spliced
            // into SQL text.
            string SQLiteconn = string.Format("Data Source={0};Version=3;", SQLitePath);

            string sqlall = @"SELECT name FROM sqlite_master WHERE type = 'table' AND name = @name ORDER BY 1";

            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection SQLiteConn = new SQLiteConnection(SQLiteconn))
                {
                    SQLiteConn.Open();

                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand(sqlall, SQLiteConn))
                    {
                        // A null datasetname is bound as an empty string rather than as DBNull.
                        SQLiteCommand.Parameters.AddWithValue("@name", datasetname ?? string.Empty);
                        // The lookup checks that datasetname is a table of the database; the
                        // query is then run and its rows returned.
                        if (SQLiteCommand.ExecuteScalar() == null)
                            return null;
                        // The same command object is reused, so the @name parameter stays bound
                        // and SQL may refer to @name.
                        SQLiteCommand.CommandText = SQL;
                        using (SQLiteDataReader dr = SQLiteCommand.ExecuteReader())
                        {
                            dt.Load(dr);

                            return dt;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Lookup and query errors are printed and return null, the same result as a
                // missing table.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// This function is used to download LINQPad to a specified install directory
        /// </summary>
        /// <param name="InstallPath"></param>
        private static void DownloadLINQPad(string InstallPath)
        {
            // Downloads the LINQPad zip into InstallPath and unpacks it, then writes and unpacks
            // drivers and queries and writes two settings files from embedded resources. A
            // progress form stays up throughout and is closed at the end.
            FormProgress progress = new FormProgress();
            progress.Show(FormProgress.ProgressBarType.Marquee, @"Preparing LINQPad for first time use, please wait a few moments..");

            // The directory created is the fixed application-data folder, which is the same path
            // both LINQPad import callers pass as InstallPath.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\LINQPad");
            string url = "https://www.linqpad.net/GetFile.aspx?LINQPad5.zip";

            using (var client = new WebClient())
            {
                // SystemDefault lets the operating system choose the TLS version for the HTTPS
                // download.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                // The lambda captures progress so that the static handler can update this
                // particular form.
                client.DownloadProgressChanged += (sender, e) => client_DownloadProgressChanged(sender, e, progress);

                // DownloadFileAsync returns at once, and the loop below waits for it to finish.
                client.DownloadFileAsync(new Uri(url), InstallPath + @"\LINQPad.zip");

                while (client.IsBusy)
                {
                    // DoEvents pumps the message queue so that the form repaints and progress
                    // events are handled while the method waits on IsBusy.
                    Application.DoEvents();
                }

                progress.UpdateProgress(100, "Unzipping LINQPad..");
                // Unzipping starts only after the busy loop has ended.
                ZipExtensions.UnZipAll(InstallPath + @"\LINQPad.zip", InstallPath);

                File.WriteAllBytes(InstallPath + @"\LINQPad_drivers_queries.zip", SAS.Properties.Resources.LINQPad_drivers_queries);
                ZipExtensions.UnZipAll(InstallPath + @"\LINQPad_drivers_queries.zip", InstallPath);

                // ConnectionsV2.xml is written near the end, and its presence makes later imports
                // skip the download.
                File.WriteAllBytes(InstallPath + @"\ConnectionsV2.xml", SAS.Properties.Resources.ConnectionsV2);
                File.WriteAllBytes(InstallPath + @"\RoamingUserOptions.xml", SAS.Properties.Resources.RoamingUserOptions);
                progress.CloseAndExist();
            }
        }

        /// <summary>
        /// The event calls back display forms to update on LINQPad download progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="progress"></param>
        public static void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args, FormProgress progress)
        {
            // ProgressPercentage runs from 0 to 100 and is shown both on the bar and in the text,
            // e.g. Downloading LINQPad: 42%.
            progress.UpdateProgress(args.ProgressPercentage, string.Format("Downloading LINQPad: {0}%", args.ProgressPercentage));
        }

        /// <summary>
        /// This function is used to launch LINQPad after migrating new data to the
        /// Sqlite database
        /// </summary>
        /// <param name="InstallPath"></param>
        private static void LaunchLINQPad(string InstallPath)
        {
            // Starts LINQPad.exe from InstallPath with that folder as the working directory, and
            // hooks its exit. A failure to start is shown to the user rather than thrown.
            Process prolinqpad = new Process();
            ProcessStartInfo info = new ProcessStartInfo();

            // Exited is raised only because EnableRaisingEvents is set to true before Start.
            // ProcessExited then deletes the database.
            prolinqpad.Exited += new EventHandler(ProcessExited);

            try
            {
                info.WindowStyle = ProcessWindowStyle.Normal;
                info.FileName = InstallPath + @"\LINQPad.exe";
                info.WorkingDirectory = InstallPath; //Path to your process
                prolinqpad.EnableRaisingEvents = true;
                prolinqpad.StartInfo = info;
                prolinqpad.Start();
            }
            catch (Exception ex)
            {
                Message.InfoMessage("An error has been encountered trying to launch LINQPad.\n" + ex.Message);
            }
        }

        internal static void ProcessExited(object sender, EventArgs e)
        {
            // Deletes the application-data sas_library.sqlite once LINQPad exits; the temp-folder
            // database used by the other imports is not touched. A failed delete is silently
            // ignored.
            string SQLitePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\LINQPad\sas_library.sqlite";

            if (File.Exists(SQLitePath))
            {
                try
                {
                    File.Delete(SQLitePath);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Builds a CREATE TABLE statement from a DataTable's columns. Each column is written as
        /// [name] followed by a type: integer for Int16, Int32 and Int64, numeric for Byte,
        /// Decimal, Double and DateTime, and text for everything else, then an optional IDENTITY
        /// and NOT NULL. Example: table t with id (Int32, AllowDBNull false) and name (String)
        /// gives CREATE TABLE "t"( [id] integer NOT NULL , [name] text ), with a newline before
        /// each column.
        /// </summary>
        public static string CreateTABLE(string tableName, DataTable table)
        {
            string sqlsc;

            sqlsc = "CREATE TABLE " + QuoteName(tableName) + "(";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Column names are wrapped in brackets and inserted as they are, without escaping.
                sqlsc += "\n [" + table.Columns[i].ColumnName + "] ";

                switch (table.Columns[i].DataType.ToString())
                {
                    case "System.Int32":
                        sqlsc += " integer ";
                        break;
                    case "System.Int64":
                        sqlsc += " integer ";
                        break;
                    case "System.Int16":
                        sqlsc += " integer";
                        break;
                    case "System.Byte":
                        sqlsc += " numeric";
                        break;
                    case "System.Decimal":
                        sqlsc += " numeric ";
                        break;
                    case "System.Double":
                        sqlsc += " numeric ";
                        break;
                    case "System.DateTime":
                        sqlsc += " numeric ";
                        break;
                    case "System.String":
                    default:
                        sqlsc += string.Format(" text ");
                        break;
                }
                // Auto-increment columns get IDENTITY(seed,step) from the DataColumn, e.g. seed 1
                // and step 1 give IDENTITY(1,1).
                if (table.Columns[i].AutoIncrement)
                {
                    sqlsc += " IDENTITY(" + table.Columns[i].AutoIncrementSeed.ToString() + "," + table.Columns[i].AutoIncrementStep.ToString() + ") ";
                }
                if (!table.Columns[i].AllowDBNull)
                {
                    sqlsc += " NOT NULL ";
                }
                // Every column ends with a comma, including the last one, which is cut off on
                // return.
                sqlsc += ",";
            }
            // Substring drops the final character, the trailing comma after the last column,
            // before the closing parenthesis is added.
            return sqlsc.Substring(0, sqlsc.Length - 1) + "\n)";
        }

        private static string QuoteName(string name)
        {
            // Wraps a name in double quotes and doubles any inner double quote: sales becomes
            // "sales" and a"b becomes "a""b". A null name is treated as empty.
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static int GetNumberOfDigits(decimal d)
        {
            // Counts the digits of the integer part, ignoring the sign: 123.45 gives
            // Floor(log10(123.45) + 1) = Floor(3.09) = 3. Any magnitude below 1, including 0,
            // gives 0.
            decimal n = System.Math.Abs(d);
            return n < 1 ? 0 : (int)System.Math.Floor(System.Math.Log10((double)n) + 1);
        }

        private static int GetDecimalCount(string dec)
        {
            // Counts the characters after the last dot: "12.345" gives 3, "7" gives 0 and "1.2.30"
            // gives 2.
            if (!dec.Contains('.')) return 0;
            return dec.Substring(dec.LastIndexOf('.') + 1).Length;
        }
    }
}
