/*
 * Exports SAS datasets (.sas7bdat and .xpt files) and DataViews into Excel workbooks through COM
 * interop. The entry points read each dataset with CsSAS.SASDataset and its formats with
 * CsSAS.GetDataFormats, then pick or add a worksheet and name it after the file without its
 * extension. They pass the DataTable to RenderDataTableOnXlSheet, whose overloads all end in the
 * five-argument version. That version writes three header rows (label, field name, format) and
 * fills each column from row 4 in one bulk assignment. The entry points report failures with
 * Message.InfoMessage and return early instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.Odbc;
using Components;
using DataTable = System.Data.DataTable;

namespace SAS
{
    public static class CsExcel
    {
        /// <summary>
        /// Asks the user for a folder and builds a visible workbook with one sheet per .sas7bdat
        /// file in it. initialfolder only preselects the dialog path when it is non-empty and
        /// exists. Otherwise the dialog opens at its own default.
        /// </summary>
        public static void ConvertSasLibraryToExcel(string initialfolder = "")
        {
            FolderBrowserDialogPathEntry folderBrowserDialogPathEntry = new FolderBrowserDialogPathEntry();
            folderBrowserDialogPathEntry.ShowNewFolderButton = false;
            folderBrowserDialogPathEntry.Description = "Select the SAS data library";
            if (initialfolder.Length > 0 && Directory.Exists(initialfolder))
            {
                folderBrowserDialogPathEntry.SelectedPath = initialfolder;
            }
            // Show the FolderBrowserDialog.  
            DialogResult result = folderBrowserDialogPathEntry.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(folderBrowserDialogPathEntry.SelectedPath);
            if (!directoryInfo.Exists)
            {
                Message.InfoMessage("The selected folder doesn't exist.");
                return;
            }
            // Only .sas7bdat files are taken here, unlike the workbook-returning variant, which
            // also takes .xpt. The enumeration order becomes the sheet order.
            List<FileInfo> filesInList = directoryInfo.EnumerateFiles("*.sas7bdat").ToList();
            if (filesInList.Count == 0)
            {
                Message.InfoMessage("There is no files with extension *.sas7bdat in the folder '" + folderBrowserDialogPathEntry.SelectedPath + "'.");
                return;
            }
            try
            {
                Excel.Application excelApp = new Excel.Application();
                Excel.Workbook excelBook = excelApp.Workbooks.Add(Type.Missing);
                // The workbook is shown before the loop so the user watches it fill.
                // ScreenUpdating is off so the many cell writes are not repainted one by one.
                excelApp.Visible = true;
                excelApp.ScreenUpdating = false;
                // i is 1-based to match Excel's sheet indexing, so the file list is read at i - 1.
                // The sheets a new workbook starts with are reused first, and later files get a
                // sheet appended after the last one. With one default sheet and three files, file
                // 1 uses Sheets[1] and files 2 and 3 are added.
                for (int i = 1; i <= filesInList.Count; i++)
                {
                    FileInfo fileDataset = filesInList[i - 1];
                    try
                    {
                        System.Data.DataTable dt = CsSAS.SASDataset(fileDataset.FullName);
                        Excel.Worksheet xlWk;
                        if (excelBook.Worksheets.Count >= i)
                        {
                            xlWk = excelBook.Sheets[i];
                        }
                        else
                        {
                            xlWk = (Microsoft.Office.Interop.Excel.Worksheet)excelBook.Worksheets.Add(After: excelBook.Worksheets[excelBook.Worksheets.Count]);
                        }
                        // A null table leaves the sheet blank, but the sheet is still renamed
                        // below.
                        if (dt != null)
                        {
                            string[] datatypes = CsSAS.GetDataFormats(fileDataset.FullName);
                            RenderDataTableOnXlSheet(dt, xlWk, datatypes);
                        }
                        // The sheet name is the file name minus its extension, so "adsl.sas7bdat"
                        // becomes "adsl". If Excel rejects the name, the exception goes to the
                        // catch below.
                        xlWk.Name = fileDataset.Name.Substring(0, fileDataset.Name.Length - fileDataset.Extension.Length);
                        // Turning updating on and then straight off again repaints once, so each
                        // finished sheet appears before the next file is processed.
                        excelApp.ScreenUpdating = true;
                        excelApp.ScreenUpdating = false;
                    }
                    catch (Exception e)
                    {
                        // Updating is restored, and the method stops at the first file that fails.
                        // The workbook stays open with the sheets done so far, and leftover
                        // default sheets are not deleted.
                        excelApp.ScreenUpdating = true;
                        Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                        return;
                    }
                }
                // Deletes the surplus default sheets from the highest index down, so the remaining
                // sheets keep their indices during the loop. With three default sheets and one
                // file, sheet 3 and then sheet 2 are deleted.
                for (int i = excelBook.Worksheets.Count; i >= filesInList.Count + 1; i--)
                {
                    excelBook.Worksheets[i].Delete();
                }
                excelApp.ScreenUpdating = true;
            }
            catch (Exception)
            {
                // Any failure outside the per-file handler, including starting Excel itself, lands
                // here with the same installation message.
                Message.InfoMessage("An error has occurred when creating the Excel file, please check that Microsoft Excel software is correctly installed on your computer.");
            }
        }
        /// <summary>
        /// Non-interactive variant that loads the named .xpt and .sas7bdat files from initialfolder
        /// into a hidden workbook and returns it. It returns null when the folder is missing or
        /// nothing matches. If a file fails, it returns the partly filled workbook. The caller must
        /// show or quit the hidden Excel instance.
        /// </summary>
        public static Excel.Workbook ConvertSasLibraryToExcelReturnWorkbook(string initialfolder, List<string> fileNames)
        {
            Excel.Application excelApp = null;
            Excel.Workbook excelBook = null;
            DirectoryInfo directoryInfo = new DirectoryInfo(initialfolder);
            if (!directoryInfo.Exists)
            {
                Message.InfoMessage("The selected folder doesn't exist.");
                return excelBook;
            }
            List<FileInfo> filesInList = directoryInfo.EnumerateFiles("*.xpt").ToList();
            List<FileInfo> files7b = directoryInfo.EnumerateFiles("*.sas7bdat").ToList();
            // The .xpt files come first, then the .sas7bdat files, and that order becomes the
            // sheet order.
            filesInList.AddRange(files7b);
            // After RemoveAt, i is decremented so the item that shifted into slot i is checked
            // too. For [a, b, c] keeping only c: a is removed and i goes back to 0, then b is
            // removed, then c is kept.
            for (int i = 0; i < filesInList.Count; i++)
            {
                FileInfo file = filesInList[i];
                // List.Contains uses ordinal, case-sensitive string equality on the full name with
                // its extension, so "ADSL.xpt" does not match "adsl.xpt".
                if (!fileNames.Contains(file.Name))
                {
                    filesInList.RemoveAt(i);
                    i--;
                }
            }
            if (filesInList.Count == 0)
            {
                Message.InfoMessage("There is no files with extension *.sas7bdat or *.xpt in the folder '" + initialfolder + "'.");
                return excelBook;
            }
            try
            {
                excelApp = new Excel.Application();
                excelBook = excelApp.Workbooks.Add(Type.Missing);
                // The instance stays hidden and is never quit here. Its lifetime passes to whoever
                // receives the returned workbook.
                excelApp.Visible = false;
                excelApp.ScreenUpdating = false;
                for (int i = 1; i <= filesInList.Count; i++)
                {
                    FileInfo fileDataset = filesInList[i - 1];
                    try
                    {
                        System.Data.DataTable dt = CsSAS.SASDataset(fileDataset.FullName);
                        Excel.Worksheet xlWk;
                        if (excelBook.Worksheets.Count >= i)
                        {
                            xlWk = excelBook.Sheets[i];
                        }
                        else
                        {
                            xlWk = (Microsoft.Office.Interop.Excel.Worksheet)excelBook.Worksheets.Add(After: excelBook.Worksheets[excelBook.Worksheets.Count]);
                        }
                        if (dt != null)
                        {
                            string[] datatypes = CsSAS.GetDataFormats(fileDataset.FullName);
                            RenderDataTableOnXlSheet(dt, xlWk, datatypes);
                        }
                        // Two selected files with the same base name, such as a.xpt and
                        // a.sas7bdat, give the same sheet name. The second rename then throws into
                        // the catch below.
                        xlWk.Name = fileDataset.Name.Substring(0, fileDataset.Name.Length - fileDataset.Extension.Length);
                    }
                    catch (Exception e)
                    {
                        excelApp.ScreenUpdating = true;
                        Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                        // The partly built workbook is returned rather than null, so callers
                        // cannot tell a failure from success by the return value alone.
                        return excelBook;
                    }
                }
                for (int i = excelBook.Worksheets.Count; i >= filesInList.Count + 1; i--)
                {
                    excelBook.Worksheets[i].Delete();
                }
                excelApp.ScreenUpdating = true;
                return excelBook;
            }
            catch (Exception)
            {
                Message.InfoMessage("An error has occurred when creating the Excel file, please check that Microsoft Excel software is correctly installed on your computer.");
                return excelBook;
            }
        }
        /// <summary>
        /// Copies the view's visible rows, in the view's sort order, through ToTable into a new
        /// visible workbook with a single sheet named name. hashvarprop maps column names to
        /// CsSAS.DataTableVarProperties and supplies the labels and formats.
        /// </summary>
        public static void OpenDataViewInExcel(DataView dataview, string name = "Data", Hashtable hashvarprop = null)
        {
            try
            {
                DataTable dt = dataview.ToTable();
                if (dt == null)
                {
                    Message.InfoMessage("The data view is empty.");
                    return;
                }
                Excel.Application excelApp = new Excel.Application();
                Excel.Workbook excelBook = excelApp.Workbooks.Add(Type.Missing);
                excelApp.Visible = true;
                Excel.Worksheet xlWk;
                xlWk = excelBook.Sheets[1];
                // Keeps only the first sheet by deleting from the highest index down to 2.
                for (int i = excelBook.Worksheets.Count; i >= 2; i--)
                {
                    excelBook.Worksheets[i].Delete();
                }
                xlWk.Name = name;
                excelApp.ScreenUpdating = false;
                RenderDataTableOnXlSheet(dt, xlWk, hashvarprop);
                excelApp.ScreenUpdating = true;
            }
            catch (Exception)
            {
                Message.InfoMessage("An error has occurred when creating the Excel file, please check that Microsoft Excel software is correctly installed on your computer.");
            }
        }
        /// <summary>
        /// Convenience wrapper that discards the sheet returned by OpenDatasetInExcelReturnSheet.
        /// </summary>
        public static void OpenDatasetInExcel(string datasetpath, bool visible = true)
        {
            OpenDatasetInExcelReturnSheet(datasetpath, visible);
        }
        /// <summary>
        /// Loads one dataset onto the only sheet of a new workbook and returns that sheet, or null
        /// on any failure. When visible is false, the "no variable" message is not shown and
        /// ScreenUpdating is left untouched.
        /// </summary>
        public static Excel.Worksheet OpenDatasetInExcelReturnSheet(string datasetpath, bool visible = true)
        {
            Excel.Application excelApp = null;
            Excel.Workbook excelBook = null;
            Excel.Worksheet excelSheet;
            try
            {
                FileInfo fileDataset = new FileInfo(datasetpath);
                if (!fileDataset.Exists)
                {
                    Message.InfoMessage("The data file '" + fileDataset.FullName + "' doesn't exist.");
                    return null;
                }

                System.Data.DataTable dt;
                try
                {
                    dt = CsSAS.SASDataset(fileDataset.FullName);
                }
                catch (Exception e)
                {
                    Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                    return null;
                }
                // A null table is treated as a dataset without variables. No Excel instance has
                // been created yet at this point.
                if (dt == null)
                {
                    if (visible)
                    {
                        Message.InfoMessage("The dataset " + fileDataset.Name + " has no variable.");
                    }
                    return null;
                }
                excelApp = new Excel.Application();
                excelBook = excelApp.Workbooks.Add(Type.Missing);
                excelApp.Visible = visible;
                // Switches off Excel's prompts and alerts for this instance, including the ones
                // for the sheet deletions below.
                excelApp.DisplayAlerts = false;
                excelSheet = excelBook.Sheets[1];
                for (int i = excelBook.Worksheets.Count; i >= 2; i--)
                {
                    excelBook.Worksheets[i].Delete();
                }
                excelSheet.Name = fileDataset.Name.Substring(0, fileDataset.Name.Length - fileDataset.Extension.Length);
                if (visible)
                {
                    excelApp.ScreenUpdating = false;
                }
                try
                {
                    string[] datatypes = CsSAS.GetDataFormats(fileDataset.FullName);
                    RenderDataTableOnXlSheet(dt, excelSheet, datatypes);
                }
                catch (Exception e)
                {
                    Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                    return null;
                }
                if (visible)
                {
                    excelApp.ScreenUpdating = true;
                }
                return excelSheet;
            }
            catch (Exception e)
            {
                Message.InfoMessage("An error has occurred when creating the Excel file, please check that Microsoft Excel software is correctly installed on your computer.\n\n" + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Same flow as OpenDatasetInExcelReturnSheet, but the instance is always hidden and the
        /// workbook is returned. A null table returns null without a message.
        /// </summary>
        public static Excel.Workbook OpenDatasetInExcelReturnWorkbook(string datasetpath)
        {
            Excel.Application excelApp = null;
            Excel.Workbook excelBook = null;
            Excel.Worksheet excelSheet;
            try
            {
                FileInfo fileDataset = new FileInfo(datasetpath);
                if (!fileDataset.Exists)
                {
                    Message.InfoMessage("The data file '" + fileDataset.FullName + "' doesn't exist.");
                    return null;
                }

                System.Data.DataTable dt;
                try
                {
                    dt = CsSAS.SASDataset(fileDataset.FullName);
                }
                catch (Exception e)
                {
                    Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                    return null;
                }
                if (dt == null)
                {
                    return null;
                }
                excelApp = new Excel.Application();
                excelBook = excelApp.Workbooks.Add(Type.Missing);
                excelApp.Visible = false;
                excelApp.DisplayAlerts = false;
                excelSheet = excelBook.Sheets[1];
                for (int i = excelBook.Worksheets.Count; i >= 2; i--)
                {
                    excelBook.Worksheets[i].Delete();
                }
                excelSheet.Name = fileDataset.Name.Substring(0, fileDataset.Name.Length - fileDataset.Extension.Length);
                try
                {
                    string[] datatypes = CsSAS.GetDataFormats(fileDataset.FullName);
                    RenderDataTableOnXlSheet(dt, excelSheet, datatypes);
                }
                catch (Exception e)
                {
                    Message.InfoMessage("An error occurred when importing file '" + fileDataset.FullName + "':\n" + e.Message);
                    return null;
                }
                return excelBook;
            }
            catch (Exception e)
            {
                Message.InfoMessage("An error has occurred when creating the Excel file, please check that Microsoft Excel software is correctly installed on your computer.\n\n" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// A plain writer: column names go in row 1, values as strings from row 2, one COM call per
        /// cell. The header is written while the first data row is processed, so a table with no
        /// rows gets no header.
        /// </summary>
        public static void DataTableToWorksheet(DataTable dt, Worksheet sheet)
        {
            int row = 1;
            foreach (DataRow dr in dt.Rows)
            {
                row++;
                for (int col = 1; col < dt.Columns.Count + 1; col++)
                {
                    //add header
                    if (row == 2)
                    {
                        sheet.Cells[1, col] = dt.Columns[(col - 1)].ColumnName;
                    }
                    // A DBNull cell is not null, but DBNull.Value.ToString() is an empty string,
                    // so missing values end up as empty cells through either branch.
                    if (dr[col - 1] == null)
                    {
                        sheet.Cells[row, col] = "";
                    }
                    else
                    {
                        sheet.Cells[row, col] = dr[col - 1].ToString();
                    }
                }
            }
            //autofit required columns
            sheet.get_Range(sheet.Cells[1, 1], sheet.Cells[row, dt.Columns.Count]).EntireColumn.AutoFit();
        }
        /// <summary>
        /// For each column, a DataTableVarProperties entry in hashvarprop under the column name
        /// supplies the label and format as given. Without an entry, or when the entry is another
        /// type (the as-cast yields null), the caption is used and the format stays null.
        /// </summary>
        public static void RenderDataTableOnXlSheet(DataTable dt, Excel.Worksheet sheet, Hashtable hashvarprop = null)
        {
            string[] columnNames = new string[dt.Columns.Count];
            string[] fieldNames = new string[dt.Columns.Count];
            string[] dataformats = new string[dt.Columns.Count];
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                fieldNames[i] = dt.Columns[i].ColumnName;
                bool found = false;
                if (hashvarprop != null)
                {
                    if (hashvarprop.ContainsKey(fieldNames[i]))
                    {
                        CsSAS.DataTableVarProperties prop = hashvarprop[fieldNames[i]] as CsSAS.DataTableVarProperties;
                        if (prop != null)
                        {
                            columnNames[i] = prop.Label;
                            dataformats[i] = prop.Format;
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    columnNames[i] = dt.Columns[i].Caption;
                    // Drops a trailing "\n(...)" part from the caption. "Age\n(AGE)" gives p = 3
                    // and becomes "Age". "\n(AGE)" gives p = 0, which fails the p > 0 test but
                    // matches StartsWith and becomes "". A caption without the marker gives p = -1
                    // and stays unchanged.
                    int p = columnNames[i].LastIndexOf("\n(");
                    if (p > 0)
                    {
                        columnNames[i] = columnNames[i].Substring(0, p);
                    }
                    else
                    {
                        if (columnNames[i].StartsWith("\n("))
                        {
                            columnNames[i] = "";
                        }
                    }
                }
            }
            RenderDataTableOnXlSheet(dt, sheet, columnNames, fieldNames, dataformats);
        }
        /// <summary>
        /// Uses captions as labels and field names as row-2 headers. A column without an entry in
        /// dataformats gets an empty format cell.
        /// </summary>
        public static void RenderDataTableOnXlSheet(DataTable dt, Worksheet xlWk, string[] dataformats)
        {
            string[] columnNames = new string[dt.Columns.Count];
            string[] fieldNames = new string[dt.Columns.Count];
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                columnNames[i] = dt.Columns[i].Caption;
                // Same caption rule as the fallback in the Hashtable overload, so both overloads
                // produce the same labels for the same table.
                int p = columnNames[i].LastIndexOf("\n(");
                if (p > 0)
                {
                    columnNames[i] = columnNames[i].Substring(0, p);
                }
                else
                {
                    if (columnNames[i].StartsWith("\n("))
                    {
                        columnNames[i] = "";
                    }
                }
                fieldNames[i] = dt.Columns[i].ColumnName;
            }
            RenderDataTableOnXlSheet(dt, xlWk, columnNames, fieldNames, dataformats);
        }
        /// <summary>
        /// Core renderer. Row 1 holds the labels, row 2 the field names, row 3 the formats, and
        /// data starts at row 4. columnNames sets the number of header columns and fieldNames the
        /// data columns, so fieldNames must be at least as long as columnNames. Each data column is
        /// written with a single Range.Value assignment of an n×1 array instead of per-cell calls.
        /// </summary>
        public static void RenderDataTableOnXlSheet(DataTable dt, Worksheet xlWk, string[] columnNames, string[] fieldNames, string[] dataformats)
        {
            Excel.Range xlRange = null;
            Excel.Range xlRange2 = null;
            try
            {
                //column names
                for (int i = 0; i < columnNames.Length; i++)
                {
                    xlWk.Cells[1, i + 1] = columnNames[i];
                    xlWk.Cells[2, i + 1] = fieldNames[i];
                    ((Excel.Range)xlWk.Cells[3, i + 1]).NumberFormat = "@";
                    // A dataformats array shorter than the column list leaves the remaining format
                    // cells as empty strings.
                    xlWk.Cells[3, i + 1] = i < dataformats.Length ? dataformats[i] : "";
                }
                //data
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        // All three buffers are allocated for each column, but only the one
                        // matching the column type is written. Range.Value for a one-column range
                        // takes a 2-D array with one column.
                        string[,] fieldData = new string[dt.Rows.Count, 1];
                        int[,] fieldDataInt = new int[dt.Rows.Count, 1];
                        double[,] fieldDataDob = new double[dt.Rows.Count, 1];
                        string colLetter = CsExcel.ExcelColumnLetter(i + 1);
                        // The range starts at row 4 of the column and is resized to one row per
                        // DataRow. For i = 0 and 10 rows, that is A4:A13.
                        xlRange = xlWk.get_Range(colLetter + "4");
                        xlRange = xlRange.get_Resize(dt.Rows.Count, 1);
                        string datatype = dt.Columns[fieldNames[i]].DataType.Name;
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            if (fieldNames[i].Length > 0)
                            {
                                // For Int32 and Double columns, a DBNull leaves the numeric buffer
                                // at its default 0. The 0 is written first and blanked later in
                                // the missing-value pass.
                                if (dt.Rows[j][fieldNames[i]] == System.DBNull.Value)
                                {
                                    fieldData[j, 0] = string.Empty;
                                }
                                else if (datatype == "Int32")
                                {
                                    fieldDataInt[j, 0] = Convert.ToInt32(dt.Rows[j][fieldNames[i]]);
                                }
                                else if (datatype == "Double")
                                {
                                    fieldDataDob[j, 0] = Convert.ToDouble(dt.Rows[j][fieldNames[i]]);
                                }
                                else if (datatype == "DateTime" && fieldNames[i].ToLower().Contains("time"))
                                {
                                    fieldData[j, 0] = Convert.ToDateTime(dt.Rows[j][fieldNames[i]]).ToShortTimeString();
                                }
                                else if (datatype == "DateTime")
                                {
                                    if (fieldNames[i].ToLower().Contains("date"))
                                    {
                                        fieldData[j, 0] = Convert.ToDateTime(dt.Rows[j][fieldNames[i]]).ToShortDateString();
                                    }
                                    else
                                    {
                                        fieldData[j, 0] = Convert.ToDateTime(dt.Rows[j][fieldNames[i]]).ToString();
                                    }
                                }
                                else
                                {
                                    fieldData[j, 0] = dt.Rows[j][fieldNames[i]].ToString();
                                }
                            }
                            else
                            {
                                fieldData[j, 0] = string.Empty;
                            }
                        }
                        // Only Int32 and Double columns reach Excel as numbers. Every other type,
                        // dates included, is sent as strings.
                        if (datatype == "Int32")
                        {
                            xlRange.Value = fieldDataInt;
                        }
                        else if (datatype == "Double")
                        {
                            xlRange.Value = fieldDataDob;
                        }
                        else
                        {
                            xlRange.Value = fieldData;
                        }
                        //Set to empty only the missing values
                        if (datatype == "Int32" || datatype == "Double")
                        {
                            if (fieldNames[i].Length > 0)
                            {
                                // The query is deferred, so Count() walks every row once to get
                                // the number of missing values.
                                var nMissing = dt.Rows.Cast<DataRow>().Where(row => row[fieldNames[i]] == System.DBNull.Value);
                                // Missing cells are blanked one COM call at a time when fewer than
                                // 2000 values are missing. Otherwise the column is rewritten in one
                                // assignment with null entries for the missing values.
                                if (nMissing.Count() < 2000)
                                {
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (dt.Rows[j][fieldNames[i]] == System.DBNull.Value)
                                        {
                                            // j + 4 maps the 0-based row index onto the sheet,
                                            // because data starts at row 4.
                                            xlWk.Cells[j + 4, i + 1].Value2 = "";
                                        }
                                    }
                                }
                                else
                                {
                                    // Missing entries stay null in the object array, so the single
                                    // assignment blanks them and rewrites the other cells with the
                                    // same numbers. With 5000 rows and 3000 missing, this is one
                                    // COM call instead of 3000.
                                    object[,] fieldDataObj = new object[dt.Rows.Count, 1];
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (dt.Rows[j][fieldNames[i]] != System.DBNull.Value)
                                        {
                                            fieldDataObj[j, 0] = datatype == "Int32" ? (object)fieldDataInt[j, 0] : (object)fieldDataDob[j, 0];
                                        }
                                    }
                                    xlRange.Value = fieldDataObj;
                                }
                            }
                        }
                    }
                }
                // The three header rows are made bold, wrapped and centred across all label
                // columns.
                string LastLetter = CsExcel.ExcelColumnLetter(columnNames.Length);
                xlRange2 = xlWk.get_Range("A1", LastLetter + "3");
                xlRange2.Font.Bold = true;
                xlRange2.WrapText = true;
                xlRange2.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                // The split and freeze act on the application's active window rather than on xlWk
                // itself. They keep rows 1 to 3 in view while scrolling.
                xlWk.Application.ActiveWindow.SplitRow = 3;
                xlWk.Application.ActiveWindow.FreezePanes = true;
                xlWk.Columns.AutoFit();
            }
            finally
            {
                ReleaseObject(xlRange2);
                ReleaseObject(xlRange);
            }
        }
        /// <summary>
        /// Decrements the COM wrapper's reference count and swallows any failure. It forces a
        /// garbage collection on every call, including for null. Setting obj to null changes only
        /// this parameter, not the caller's variable, so the caller must not use the released
        /// object afterwards.
        /// </summary>
        private static void ReleaseObject(object obj)
        {
            try
            {
                if (obj != null)
                {
                    Marshal.ReleaseComObject(obj);
                    obj = null;
                }
            }
            catch
            {
                obj = null;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Maps a 1-based column number to its letters. Up to 26 it is a single letter: 1 is 'A'
        /// (65) and 26 is 'Z'. Above that, 27 gives (26 / 26) + 64 = 'A' and 26 % 26 + 65 = 'A', so
        /// "AA", and 52 gives "AZ". Only two letters are built, so the mapping holds for 1 to 702
        /// ("ZZ").
        /// </summary>
        public static string ExcelColumnLetter(int intCol)
        {
            if (intCol <= 26)
            {
                return ((char)(intCol + 64)).ToString();
            }
            else
            {
                int intFirstLetter = ((intCol - 1) / 26) + 64;
                int intSecondLetter = ((intCol - 1) % 26) + 65;
                return ((char)intFirstLetter).ToString() + (char)intSecondLetter;
            }
        }
    }
}
