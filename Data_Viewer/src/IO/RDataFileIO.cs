/*
 * Reads an R .rdata file through an embedded R engine and turns each data frame or matrix in it
 * into a dataset of SAS-style variables. ReadDataFile loads the file into the engine, converts
 * every frame or matrix to a string DataTable with RObjectToDataTable, and lets the user pick
 * objects in a preview window unless only one exists or AllData is set. The picked tables are
 * typed by IOMethods.SetColumnTypes and copied column by column into variables. A partial read
 * stops at 10000 rows, and ReadRemainingDataFile later appends further rows using the DataFrame or
 * matrix handed back through the out parameter. RDataToDataTable converts one object that is
 * already loaded in the engine.
 */
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using Microsoft.WindowsAPICodePack.Dialogs;
using RDotNet;
using SAS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Utilities;
using Utilities.Collections;
using Application = System.Windows.Application;
using DataView = System.Data.DataView;

namespace Data_Viewer.IO {
    /// <summary>
    /// Registers the .rdata extension for both reading and writing, and sets MultiSupport because a
    /// single file can hold several datasets.
    /// </summary>
    public class RDataFileIO : DataFileIO {

        public RDataFileIO() {
            SupportedInputFiles = new string[1] { ".rdata" };
            SupportedOutputFiles = SupportedInputFiles;

            this.Name = "RData";
            this.MultiSupport = true;
        }


        /// <summary>
        /// Needs a FileStream because R loads the file from its path, not from the stream's bytes.
        /// Returns an empty DataFile when the read is cancelled, the engine is unavailable or no
        /// objects are selected. On an exception it shows the message and returns whatever datasets
        /// were built before the failure.
        /// </summary>
        public override DataFile ReadDataFile(Stream Stream, out Tuple<DataFrame, CharacterMatrix> Data, bool LoadPartial = false) {

            FileStream fStream = Stream as FileStream;
            if (fStream == null)
                throw new NotSupportedException();


            FileInfo fileInfo = new FileInfo(fStream.Name);
            DataFile df = new DataFile();

            Data = null;

            List<DataTable> dts = new List<DataTable>();
            Tuple<DataFrame, CharacterMatrix> retVal = null;

           

            try {

                df.Datasets = new BulkObservableCollection<Dataset>();
                df.Name = fileInfo.Name;
                df.Location = fileInfo.FullName;

                // In the store build the dialog always sets Cancel, so the read always stops here,
                // whichever button is pressed.
                if (App.MicrosoftStoreVersion) {
                    bool Cancel = false;
                    // The dialog runs through the UI dispatcher because ReadDataFile may be called
                    // off the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        string[] buttons = { "Visit on vendor.example", "Download", "Cancel" };
                        int result = CommonWPF.Views.Messages.MessageDialog.Show("Opening R Data", null, $"We've detected that you are running Datasly from the Microsoft Store.{Environment.NewLine}{Environment.NewLine}Unfortunately this feature is only available on the standard version available at vendor.example. {Environment.NewLine}{Environment.NewLine}Press 'Visit' to browse the Datasly homepage, or 'Download' to download the standard version.", buttons);
                        if (result == 0)
                            System.Diagnostics.Process.Start("https://www.vendor.example/product");
                        if (result == 1)
                            System.Diagnostics.Process.Start("https://downloads.example/Account/installer.zip");
                        Cancel = true;
                    }));
                    if (Cancel) {
                        Data = null;
                        return new DataFile();
                    }
                    
                }

                App.WriteToLog("Starting to initialize R engine");

                // A null engine means R could not be started, and the read ends with an empty
                // file.
                REngine engine = REngineClass.GetInitializedREngine();

                if (engine == null) {
                    App.WriteToLog("Failed to initialize R engine");
                    Data = null;
                    return new DataFile();
                }

                App.WriteToLog("Successfully initialized R engine");

                // Backslashes become forward slashes so that R sees a usable path. Single quotes
                // are escaped because the path is placed inside a single-quoted R string.
                string path = fileInfo.FullName.Replace("\\", "/").Replace("'", "\\'");

                //Find all dataframes in the R object instance
                string[] fileObjects = engine.Evaluate("load('" + path + "', verbose=TRUE) ").AsCharacter().ToArray();

                //Read all dataframes
                int frameCount = 0;
                List<String> selectedObjects = new List<string>();
                Dictionary<string, bool> hasHeaderRows = new Dictionary<string, bool>();
                foreach (string obj in fileObjects) {
                    // Objects that are neither data frames nor matrices are skipped here, so they
                    // get no DataTable and no header flag.
                    if (engine.GetSymbol(obj).IsDataFrame() || engine.GetSymbol(obj).IsMatrix()) {
                        frameCount++;
                        bool HasHeaderRow = true;
                        DataFrame dframe;
                        CharacterMatrix matrx;
                        // A partial read passes 0 and 10000, which become the from and to row
                        // indices. A 25000-row frame therefore yields rows 0 to 9999.
                        if (LoadPartial)
                            dts.Add(RObjectToDataTable(engine, obj, ref HasHeaderRow, LoadPartial, 0, 10000, out dframe, out matrx));
                        else
                            dts.Add(RObjectToDataTable(engine, obj, ref HasHeaderRow, LoadPartial, null, null, out dframe, out matrx));
                        // The header flag is kept per object name because the matrix branch of
                        // RObjectToDataTable may set it to false.
                        hasHeaderRows[obj] = HasHeaderRow;

                        // Keeps the first non-null DataFrame and the first non-null matrix. With
                        // objects A (frame), B (matrix) and C (frame), Data ends up as A's frame
                        // and B's matrix.
                        retVal = new Tuple<DataFrame, CharacterMatrix>(retVal != null && retVal.Item1 != null ? retVal.Item1 : dframe, retVal != null && retVal.Item2 != null ? retVal.Item2 : matrx);
                    }
                }


                Data = retVal;

                // Selecting all names can include objects that are not tables, but the loop below
                // skips them because no DataTable carries their name.
                if (AllData || frameCount == 1) {
                    // We have specified that all data is open or there is only one dataset, so select all objects automatically
                    selectedObjects = fileObjects.ToList();
                }
                else {
                    using (StreamReader reader = new StreamReader(Stream, Encoding.UTF8, false, 512, true)) {
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            // The preview window is created on the UI thread and gets the already
                            // converted tables, so it can show them without querying R again.
                            selectedObjects = Views.Windows.RDataPreviewWindow.Show(Stream, fileObjects, engine, dts.ToArray());
                        }));
                    }
                    
                }
                if (selectedObjects == null || selectedObjects.Count == 0) {
                    Data = null;
                    return new DataFile();
                }


                foreach (string obj in selectedObjects) {

                    // Matches by TableName, which RObjectToDataTable sets to the R object name.
                    DataTable dt = dts.Where(t => t.TableName == obj).FirstOrDefault();

                    if (dt == null)
                        continue;
                    // The tables are built with every cell as a string, and this call assigns the
                    // column types that decide Numeric or Character below.
                    dt = IOMethods.SetColumnTypes(dt);
                    bool HasHeaderRow = hasHeaderRows[obj];

                    SASVariable[] variables = new SASVariable[dt.Columns.Count];
                    for (int i = 0; i < variables.Length; i++) {
                        // With a header, the column name becomes the variable name, and a caption
                        // that differs from it is kept as the label. Without one, names come from
                        // IOMethods.GetColumnName by position.
                        if (HasHeaderRow) {
                            variables[i] = new SASVariable(dt.Columns[i].ColumnName);
                            if (dt.Columns[i].Caption != dt.Columns[i].ColumnName)
                                variables[i].Label = dt.Columns[i].Caption;
                        }
                        else
                            variables[i] = new SASVariable(IOMethods.GetColumnName(i) ?? "");

                        // Only Int32 and Double columns count as numeric; every other type is
                        // treated as character.
                        variables[i].Type = dt.Columns[i].DataType == typeof(Int32) || dt.Columns[i].DataType == typeof(Double) ? VariableType.Numeric : VariableType.Character;
                    }

                    for (int row = 0; row < dt.Rows.Count; row++) {
                        for (int column = 0; column < dt.Columns.Count; column++) {
                            VariableContent variableContent = new VariableContent(dt.Rows[row][column], row);
                            // A DBNull in a numeric column is stored as negative infinity, which
                            // keeps missing numeric cells numeric.
                            if (variables[column].Type == VariableType.Numeric)
                                if (dt.Rows[row][column].GetType() == typeof(DBNull))
                                    variableContent.Content = Double.NegativeInfinity;

                            variables[column].Values.Add(variableContent);
                        }
                    }

                    // The dataset name is upper-cased, which is why ReadRemainingDataFile compares
                    // names case-insensitively.
                    df.Datasets.Add(new RDataFrameDataset(obj.ToString().ToUpper(), HasHeaderRow, variables));
                }
            }
            catch (Exception ex) {
                Data = null;
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return df;
        }

        /// <summary>
        /// Convenience overload that throws away the DataFrame and matrix references.
        /// </summary>
        public override DataFile ReadDataFile(Stream Stream, bool LoadPartial) {
            Tuple<DataFrame, CharacterMatrix> Data = null;
            return ReadDataFile(Stream, out Data, LoadPartial);
        }

        /// <summary>
        /// Builds an R expression get("name") with backslashes and double quotes escaped. This lets
        /// names with spaces or other symbols be used inside the evaluated R code.
        /// </summary>
        private static string RRef(string name) {
            return "get(\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\")";
        }

        /// <summary>
        /// Converts one loaded R object into a DataTable of strings and returns the source
        /// DataFrame or CharacterMatrix through the out parameters. HasHeaderRow is left unchanged
        /// for data frames. It is set to true or false for matrices depending on whether they have
        /// column names. Returns null, with both outputs null, for any other kind of object.
        /// </summary>
        public static DataTable RObjectToDataTable(REngine engine, string obj, ref bool HasHeaderRow, bool LoadPartial, int? FromIndex, int? LoadCount, out DataFrame DataFrame, out CharacterMatrix Matrix) {
            if (engine.GetSymbol(obj).IsDataFrame()) {
                DataTable dt = new DataTable();
                dt.TableName = obj.ToString();
                DataFrame df = engine.GetSymbol(obj).AsDataFrame();

                DataFrame = df;
                Matrix = null;

                int from = FromIndex == null ? 0 : (int)FromIndex;
                // LoadCount acts as an exclusive end index capped at the row count. For example,
                // with LoadCount 10000 and 300 rows, to is 300.
                int to = LoadCount == null ? df.RowCount : (int)LoadCount > df.RowCount ? df.RowCount : (int)LoadCount;

                // Row names that all parse as integers, such as "1","2","3", are treated as the
                // default index and dropped. Any non-numeric name, such as "a", adds a leading
                // row-name column.
                bool HasRowNameAsIndex = !df.RowNames.All(r => int.TryParse(r, out var intVal));

                if (HasRowNameAsIndex) {
                    // The extra column is named RowLabel when the frame already has a Label or
                    // label column, so it does not clash with it.
                    if (df.ColumnNames.Contains("Label") || df.ColumnNames.Contains("label")) {
                        dt.Columns.Add("RowLabel");
                    }
                    else
                        dt.Columns.Add("Label");
                }

                for (int i = 0; i < df.ColumnCount; i++) {
                    DataColumn col = dt.Columns.Add(df.Names[i]);
                    // Reads the R "label" attribute of column i+1, since R indices are 1-based.
                    // When the attribute is present, its first element becomes the DataColumn
                    // caption.
                    CharacterVector caption = engine.Evaluate($"attr({RRef(obj)}[[{(i + 1)}]],\"label\")").AsCharacter();
                    if (caption != null) {
                        col.Caption = caption.ToArray()[0];
                    }
                }
                for (int row = from; row < to; row++) {
                    DataRow dr = dt.NewRow();
                    if (HasRowNameAsIndex) {
                        // When a row-name column exists, the DataTable has one more column than
                        // the frame. Table column 0 takes the row name, and table column c takes
                        // frame column c-1.
                        for (int column = 0; column < df.ColumnCount + 1; column++) {
                            if (column == 0) {
                                dr[column] = df.RowNames[row];
                            }
                            else
                                dr[column] = df[column - 1][row].ToString();
                        }
                    }
                    else {
                        for (int column = 0; column < df.ColumnCount; column++) {
                            dr[column] = df[column][row].ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            else if (engine.GetSymbol(obj).IsMatrix()) {
                CharacterMatrix ma = engine.GetSymbol(obj).AsCharacterMatrix();

                DataFrame = null;
                Matrix = ma;

                DataTable dt = new DataTable();
                dt.TableName = obj.ToString();
                int from = FromIndex == null ? 0 : (int)FromIndex;
                int to = LoadCount == null ? ma.RowCount : (int)LoadCount > ma.RowCount ? ma.RowCount : (int)LoadCount;

                // Matrices use their rownames for the leading column whenever rownames are
                // present, unlike data frames, which check whether the names are numeric.
                CharacterVector RowNames = engine.Evaluate($"rownames({RRef(obj)})").AsCharacter();
                if (RowNames != null) {
                    CharacterVector colNames = engine.Evaluate($"colnames({RRef(obj)})").AsCharacter();
                    if (colNames != null) {
                        var cNames = colNames.ToArray();
                        if (cNames.Contains("Label") || cNames.Contains("label"))
                            dt.Columns.Add("RowLabel");
                        else
                            dt.Columns.Add("Label");
                    }
                    else
                        dt.Columns.Add("Label");
                }

                CharacterVector HeaderNames = engine.Evaluate($"colnames({RRef(obj)})").AsCharacter();

                // Column names mark the matrix as having a header row. Without them, unnamed
                // DataColumns are added and the header flag is cleared.
                if (HeaderNames != null) {
                    var names = HeaderNames.ToArray();
                    HasHeaderRow = true;
                    for (int i = 0; i < names.Count(); i++) {
                        DataColumn col = dt.Columns.Add(names[i]);
                        CharacterVector caption = engine.Evaluate($"attr({RRef(obj)}[[{(i + 1)}]],\"label\")").AsCharacter();
                        if (caption != null) {
                            col.Caption = HeaderNames.ToArray()[0];
                        }
                    }
                }
                else {
                    for (int column = 0; column < ma.ColumnCount; column++) {
                        dt.Columns.Add();
                    }
                    HasHeaderRow = false;
                }

                for (int row = from; row < to; row++) {
                    DataRow dr = dt.NewRow();
                    if (RowNames != null) {
                        var rNames = RowNames.ToArray();
                        // Same shift as for frames: matrix column c-1 fills table column c after
                        // the row-name column.
                        for (int column = 0; column < ma.ColumnCount + 1; column++) {
                            if (column == 0) {
                                dr[column] = rNames[row];
                            }
                            else
                                dr[column] = ma[row, column - 1].ToString();
                        }
                    }
                    else {
                        for (int column = 0; column < ma.ColumnCount; column++) {
                            dr[column] = ma[row, column].ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                return dt;
            }


            DataFrame = null;
            Matrix = null;
            return null;
        }

        /// <summary>
        /// Converts an object that is already loaded into the engine by name, with all rows, and
        /// returns the typed table. Returns null when the engine is unavailable or the symbol
        /// lookup throws. An object that is neither a frame nor a matrix gives an empty table named
        /// after it.
        /// </summary>
        public static DataTable RDataToDataTable(string path, string name) {
            REngine engine = REngineClass.GetInitializedREngine();
            DataTable dt = new DataTable();
            dt.TableName = name;

            if (engine == null)
                return null;

            path = path.Replace("\\", "/");

            try {
                var df = engine.GetSymbol(name);
            }
            catch {
                return null;
            }


            if (engine.GetSymbol(name).IsDataFrame()) {
                DataTable RawData = new DataTable();
                RawData.TableName = name;
                bool HasHeaderRow = true;

                DataFrame df = engine.GetSymbol(name).AsDataFrame();

                // Uses the same numeric row-name test and Label/RowLabel naming as
                // RObjectToDataTable.
                bool HasRowNameAsIndex = !df.RowNames.All(r => int.TryParse(r, out var intVal));

                if (HasRowNameAsIndex) {
                    if (df.ColumnNames.Contains("Label") || df.ColumnNames.Contains("label"))
                        RawData.Columns.Add("RowLabel");
                    else
                        RawData.Columns.Add("Label");
                }

                for (int i = 0; i < df.ColumnCount; i++) {
                    DataColumn col = RawData.Columns.Add(df.Names[i]);

                    CharacterVector caption = engine.Evaluate($"attr({RRef(name)}[[{(i + 1)}]],\"label\")").AsCharacter();
                    if (caption != null) {
                        col.Caption = caption.ToArray()[0];
                    }

                }
                for (int row = 0; row < df.RowCount; row++) {
                    DataRow dr = RawData.NewRow();
                    if (HasRowNameAsIndex) {
                        for (int column = 0; column < df.ColumnCount + 1; column++) {
                            if (column == 0) {
                                dr[column] = df.RowNames[row];
                            }
                            else
                                dr[column] = df[column - 1][row].ToString();
                        }
                    }
                    else {
                        for (int column = 0; column < df.ColumnCount; column++) {
                            dr[column] = df[column][row].ToString();
                        }
                    }
                    RawData.Rows.Add(dr);

                }
                // The result is the typed copy returned by SetColumnTypes, not the string-only
                // RawData.
                dt = IOMethods.SetColumnTypes(RawData);
            }
            else if (engine.GetSymbol(name).IsMatrix()) {
                CharacterMatrix ma = engine.GetSymbol(name).AsCharacterMatrix();

                DataTable RawData = new DataTable();
                RawData.TableName = name;

                // Row names add a leading column, named RowLabel when a Label or label column
                // already exists.
                CharacterVector RowNames = engine.Evaluate($"rownames({RRef(name)})").AsCharacter();
                if (RowNames != null) {
                    CharacterVector colNames = engine.Evaluate($"colnames({RRef(name)})").AsCharacter();
                    if (colNames != null) {
                        var cNames = colNames.ToArray();
                        if (cNames.Contains("Label") || cNames.Contains("label"))
                            RawData.Columns.Add("RowLabel");
                        else
                            RawData.Columns.Add("Label");
                    }
                    else
                        RawData.Columns.Add("Label");
                }

                CharacterVector HeaderNames = engine.Evaluate($"colnames({RRef(name)})").AsCharacter();

                bool HasHeaderRow;
                if (HeaderNames != null) {
                    var names = HeaderNames.ToArray();
                    for (int i = 0; i < names.Count(); i++) {
                        DataColumn col = RawData.Columns.Add(names[i]);
                        CharacterVector caption = engine.Evaluate($"attr({RRef(name)}[[{(i + 1)}]],\"label\")").AsCharacter();
                        if (caption != null) {
                            col.Caption = HeaderNames.ToArray()[0];
                        }
                    }
                    HasHeaderRow = true;

                }
                else {
                    for (int column = 0; column < ma.ColumnCount; column++) {
                        RawData.Columns.Add();
                    }
                    HasHeaderRow = false;
                }



                // Unlike RObjectToDataTable, every row is read, because this method has no range
                // arguments.
                for (int row = 0; row < ma.RowCount; row++) {
                    DataRow dr = RawData.NewRow();
                    if (RowNames != null) {
                        var rNames = RowNames.ToArray();
                        for (int column = 0; column < ma.ColumnCount + 1; column++) {
                            if (column == 0) {
                                dr[column] = rNames[row];
                            }
                            else
                                dr[column] = ma[row, column - 1].ToString();
                        }
                    }
                    else {
                        for (int column = 0; column < ma.ColumnCount; column++) {
                            dr[column] = ma[row, column].ToString();
                        }
                    }
                    RawData.Rows.Add(dr);

                }
                dt = IOMethods.SetColumnTypes(RawData);
            }


            return dt;
        }

        /// <summary>
        /// Appends rows to a dataset that was loaded partially, matching the dataset and R object
        /// by name regardless of case. FromIndex is 1-based. After a first read of 10000 rows,
        /// FromIndex 10001 with LoadCount 5000 adds rows 10000 to 14999 and stops early at the
        /// object's row count.
        /// </summary>
        public override DataModel.Data.DataFiles.DataFile ReadRemainingDataFile(DataModel.Data.DataFiles.DataFile LoadedData, String ObjectName, DataFrame DataFrame, CharacterMatrix Matrix, int FromIndex, int LoadCount) {

            DataFile retVal = LoadedData;
            Dataset ds = retVal.Datasets.FirstOrDefault(d => d.Name.ToLower() == ObjectName.ToLower());

            REngine engine = REngineClass.GetInitializedREngine();

            
            // Loads the file again so the object's symbol exists in the engine and its kind can be
            // checked.
            string[] fileObjects = engine.Evaluate("load('" + retVal.Location.Replace("\\", "/").Replace("'", "\\'") + "', verbose=TRUE) ").AsCharacter().ToArray();
            var obj = fileObjects.ToList().FirstOrDefault(i => i.ToLower() == ObjectName.ToLower());

            if (engine.GetSymbol(obj).IsDataFrame()) {
            
                // The rows come from the DataFrame passed in, not from a fresh lookup, so it must
                // be the one ReadDataFile returned for this object.
                DataFrame df = DataFrame;
                var variables = ds.Variables.ToArray();
                // A dataset with one more variable than the frame has columns has a leading
                // row-name variable. For example, 6 variables and 5 columns give an offset of 1,
                // so variable 0 takes the row names.
                int offset = ds.Variables.Count - df.ColumnCount;
                for (int row = FromIndex - 1; row < FromIndex - 1 + LoadCount; row++) {
                    if (row >= df.RowCount) break;
                    for (int column = 0; column < ds.Variables.Count; column++) {
                        // Cells are stored as the raw R values rather than the strings produced by
                        // the first read.
                        object value = column < offset ? df.RowNames[row] : df[column - offset][row];
                        VariableContent variableContent = new VariableContent(value, row);
                        // As in ReadDataFile, DBNull in a numeric variable becomes negative
                        // infinity.
                        if (variables[column].Type == VariableType.Numeric)
                            if (value.GetType() == typeof(DBNull))
                                variableContent.Content = Double.NegativeInfinity;

                        variables[column].Values.Add(variableContent);
                    }
                }
            } else if(engine.GetSymbol(obj).IsMatrix())  {
                // For matrices, the matrix and its rownames are fetched again from the engine
                // instead of using the Matrix argument.
                CharacterMatrix ma = engine.GetSymbol(obj).AsCharacterMatrix();
                CharacterVector RowNames = engine.Evaluate($"rownames({RRef(obj)})").AsCharacter();
                string[] rNames = RowNames == null ? null : RowNames.ToArray();

                var variables = ds.Variables.ToArray();
                // The offset is 1 when the dataset has a row-name variable before the matrix
                // columns, and 0 otherwise.
                int offset = ds.Variables.Count - ma.ColumnCount;
                for (int row = FromIndex - 1; row < FromIndex - 1 + LoadCount; row++) {
                    if (row >= ma.RowCount) break;
                    for (int column = 0; column < ds.Variables.Count; column++) {
                        object value = column < offset ? rNames[row] : ma[row, column - offset];
                        VariableContent variableContent = new VariableContent(value, row);
                        if (variables[column].Type == VariableType.Numeric)
                            if (value.GetType() == typeof(DBNull))
                                variableContent.Content = Double.NegativeInfinity;

                        variables[column].Values.Add(variableContent);
                    }
                }
            }



            // LoadedData is changed in place and returned, so existing references see the appended
            // values.
            return retVal;
        }

        
    }

    
}
