/*
 * Exports a dataset's variables to a new Excel workbook through COM interop, either as a plain
 * data sheet (OpenView) or as a data sheet plus a pivot table on a second sheet (OpenPivot). Both
 * methods follow the same path. Without premium they first ask the user on the UI thread whether
 * to go on. They then build one two-dimensional object array of header rows and cell text and
 * write it to the sheet in a single range assignment. Calculation and screen updating stay off
 * while the sheet is filled and are turned back on at the end. CanOpen probes whether an Excel
 * instance can be created at all.
 */
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Reflection;

namespace Data_Viewer.DataViewers
{
    public class ExcelViewer
    {
        /// <summary>
        /// Evaluated once per instance, when the viewer is constructed: true while the account's
        /// premium expiration lies in the future, or whenever the app is not the commercial
        /// version.
        /// </summary>
        private bool premiumEnabled = ViewModels.Windows.MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;

        /// <summary>
        /// Passed for optional COM parameters so Excel applies their defaults.
        /// </summary>
        private static object useDefault = System.Type.Missing;
        private static void SetCellValue(Worksheet targetSheet, string cell, object value)
        {
            targetSheet.Range[cell, useDefault].Value[XlRangeValueDataType.xlRangeValueDefault] = value;
        }

        /// <summary>
        /// Writes every variable as a column: header rows first, then one row per value.
        /// </summary>
        public void OpenView(Dataset Dataset)
        {
            bool continueExecution = true; ;


            if (!premiumEnabled)
            {
                // Invoke runs the dialog synchronously on the UI thread, so continueExecution is
                // settled before it is checked below. Button 0 opens the pricing page and stops, 1
                // continues, 2 stops; any other result leaves execution going.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    var result = CommonWPF.Views.Messages.MessageDialog.Show("Info", null, "The free version of Datasly will show a text overlay on your data views.", new string[] { "Learn more", "Continue", "Cancel" });
                    if (result == 0)
                    {
                        System.Diagnostics.Process.Start("https://midalia.com/datasly#pricing");
                        continueExecution = false;
                    }
                    if (result == 1)
                    {

                    }
                    if (result == 2)
                    {
                        continueExecution = false;
                    }
                }));


            }







            if (!continueExecution)
                return;
            var excel = new Microsoft.Office.Interop.Excel.Application();
            excel.Visible = true;
            var workBook = excel.Workbooks.Add();

            Worksheet dataSheet = workBook.Sheets[1];
            excel.Calculation = XlCalculation.xlCalculationManual;

            // Deletes from the highest index down to 2 so removing a sheet never shifts one still
            // to be visited, leaving only sheet 1.
            for (int i = workBook.Worksheets.Count; i >= 2; i--)
            {
                workBook.Worksheets[i].Delete();
            }

            // The sheet is renamed only when the name exceeds 30 characters, keeping the first 30;
            // shorter names leave the default sheet name.
            if (Dataset.Name.Length > 30)
                dataSheet.Name = Dataset.Name.Substring(0, 30);



            excel.ScreenUpdating = false;

            int Max_Column = Dataset.Variables.Count;
            int Max_Row = 3;
            int addRows = 0;


            // Guards the Max calls below, which would throw on an empty variable list; with no
            // variables only the calculation and screen settings are touched.
            if (Max_Column > 0)
            {
                bool isSAS = Dataset is SASDataset;
                // SAS datasets get three header rows (label, name, format string), others one row
                // (name).
                Max_Row = isSAS ? 3 : 1;
                // Without premium two extra rows are reserved: a blank spacer and a footer. For
                // 100 values in a SAS dataset the array has 3 + 100 + 2 = 105 rows, and the footer
                // lands in the last one.
                addRows = premiumEnabled ? Dataset.Variables.Max(v => v.Values.Count) : Dataset.Variables.Max(v => v.Values.Count) + 2;
                System.Array VarData = new object[Max_Row + addRows, Max_Column];


                //Assign header
                for (int columnNo = 0; columnNo < Dataset.Variables.Count; columnNo++)
                {

                    //Assign value
                    if (isSAS && Dataset.Variables[columnNo] is SASVariable)
                    {


                        VarData.SetValue(((SASVariable)Dataset.Variables[columnNo]).Label, 0, columnNo);

                        VarData.SetValue(Dataset.Variables[columnNo].Name, 1, columnNo);
                        VarData.SetValue(((SASVariable)Dataset.Variables[columnNo]).GetFullFormatString(), 2, columnNo);

                    }
                    else
                    {

                        VarData.SetValue(Dataset.Variables[columnNo].Name, 0, columnNo);
                    }


                    int rows = Dataset.Variables[columnNo].Values.Count;
                    // Variables shorter than the longest one leave their remaining cells null,
                    // which Excel writes as empty.
                    for (int rowNo = 0; rowNo < rows; rowNo++)
                    {

                        object cellContent = Dataset.Variables[columnNo].Values[rowNo].Content;

                        //get from data format
                        if (Dataset.Variables[columnNo].DataFormat != null)
                        {

                            cellContent = Dataset.Variables[columnNo].DataFormat.GetValue(cellContent);
                        }

                        string cellText = VariableContent.ToText(cellContent);
                        // Cells whose text is "NULL" are written as empty.
                        if (cellText.Equals("NULL"))
                        {
                            cellText = string.Empty;
                        }
                        VarData.SetValue(cellText, rowNo + Max_Row, columnNo);
                    }
                }
                if (!premiumEnabled)
                {
                    VarData.SetValue("Created with Datasly", Max_Row + addRows - 1, 0);

                    var assembly = Assembly.GetExecutingAssembly();

                    // Writes the embedded image to logo.png in the temp folder, replacing any
                    // earlier copy, because SetBackgroundPicture takes a file path.
                    using (var stream = assembly.GetManifestResourceStream("Data_Viewer.Resources.General.midalia_logo_300x58_transparent_more.png"))
                    {
                        byte[] imagearray = new byte[stream.Length];
                        stream.Read(imagearray, 0, imagearray.Length);

                        var fileLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "logo.png");
                        System.IO.File.WriteAllBytes(fileLocation, imagearray);


                        dataSheet.SetBackgroundPicture(fileLocation);
                    }

                }


                // Covers exactly the array's dimensions starting at A1, so one assignment fills
                // the whole block.
                Microsoft.Office.Interop.Excel.Range c2 = (dataSheet.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range).Resize[VarData.GetLength(0), VarData.GetLength(1)];




                // The text format is set before the values so Excel stores each cell as the
                // literal string rather than converting it.
                c2.NumberFormat = "@";
                c2.Value = VarData;

                // Freezes all header rows, one or three, so they stay visible while scrolling.
                dataSheet.Application.ActiveWindow.SplitRow = Max_Row;
                dataSheet.Application.ActiveWindow.FreezePanes = true;

                // Puts the cursor on the first data row.
                if (addRows > 0)
                {
                    Microsoft.Office.Interop.Excel.Range r2 = dataSheet.Cells[Max_Row + 1, 1] as Microsoft.Office.Interop.Excel.Range;
                    r2.Select();
                }

                // Styles only the header block, from A1 to the last variable's column in the last
                // header row.
                Microsoft.Office.Interop.Excel.Range r1 = dataSheet.Range["A1", Common.Extensions.GetColumnLetter(Dataset.Variables.Count) + Max_Row.ToString()];

                r1.Font.Bold = true; //Bold Header row
                r1.WrapText = true;//Wrap Text 
                r1.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;

                dataSheet.Columns.AutoFit();

            }



            excel.Calculation = XlCalculation.xlCalculationAutomatic;
            excel.ScreenUpdating = true;

        }

        /// <summary>
        /// Same export as OpenView but with a single header row, then builds a pivot table on a new
        /// sheet named PIVOT from that data.
        /// </summary>
        public void OpenPivot(Dataset Dataset)
        {
            bool continueExecution = true; ;


            if (!premiumEnabled)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    var result = CommonWPF.Views.Messages.MessageDialog.Show("Info", null, "The free version of Datasly will show a text overlay on your tables.", new string[] { "Learn more", "Continue", "Cancel" });
                    if (result == 0)
                    {
                        System.Diagnostics.Process.Start("https://midalia.com/datasly#pricing");
                        continueExecution = false;
                    }
                    if (result == 1)
                    {

                    }
                    if (result == 2)
                    {
                        continueExecution = false;
                    }
                }));


            }


            if (!continueExecution)
                return;

            var excel = new Microsoft.Office.Interop.Excel.Application();

            excel.Visible = true;
            var workBook = excel.Workbooks.Add();

            Worksheet dataSheet = workBook.Sheets[1];
            excel.Calculation = XlCalculation.xlCalculationManual;

            for (int i = workBook.Worksheets.Count; i >= 2; i--)
            {
                workBook.Worksheets[i].Delete();
            }

            if (Dataset.Name.Length > 30)
                dataSheet.Name = Dataset.Name.Substring(0, 30);


            PivotTable pivotTable1 = null;

            Microsoft.Office.Interop.Excel.Range range1 = null;
            Microsoft.Office.Interop.Excel.Range destination1 = null;





            string pivotTable1Name = "PIVOT";

            excel.ScreenUpdating = false;

            int Max_Column = Dataset.Variables.Count;
            int Max_Row = 1;
            int addRows = 0;

            if (Max_Column > 0)
            {
                bool isSAS = Dataset is SASDataset;


                addRows = premiumEnabled ? Dataset.Variables.Max(v => v.Values.Count) : Dataset.Variables.Max(v => v.Values.Count) + 2;
                System.Array VarData = new object[Max_Row + addRows, Max_Column];


                //Assign header
                for (int columnNo = 0; columnNo < Dataset.Variables.Count; columnNo++)
                {

                    //Assign value
                    if (isSAS && Dataset.Variables[columnNo] is SASVariable)
                    {
                        // The header combines name and label, e.g. name AGE with label Age gives
                        // "AGE (Age)"; an empty label gives just "AGE".
                        if (!string.IsNullOrEmpty(Dataset.Variables[columnNo].Name))

                            VarData.SetValue(Dataset.Variables[columnNo].Name + (string.IsNullOrEmpty(((SASVariable)Dataset.Variables[columnNo]).Label) ? "" : " (" + ((SASVariable)Dataset.Variables[columnNo]).Label + ")"), 0, columnNo);
                        else if (string.IsNullOrEmpty(Dataset.Variables[columnNo].Name) && !string.IsNullOrEmpty(((SASVariable)Dataset.Variables[columnNo]).Label))
                            VarData.SetValue(((SASVariable)Dataset.Variables[columnNo]).Label, 0, columnNo);
                        else
                            VarData.SetValue(" ", 0, columnNo);

                    }
                    else
                    {

                        VarData.SetValue(Dataset.Variables[columnNo].Name, 0, columnNo);
                    }


                    int rows = Dataset.Variables[columnNo].Values.Count;
                    for (int rowNo = 0; rowNo < rows; rowNo++)
                    {

                        object cellContent = Dataset.Variables[columnNo].Values[rowNo].Content;

                        //get from data format
                        if (Dataset.Variables[columnNo].DataFormat != null)
                        {

                            cellContent = Dataset.Variables[columnNo].DataFormat.GetValue(cellContent);
                        }

                        string cellText = VariableContent.ToText(cellContent);
                        if (cellText.Equals("NULL"))
                        {
                            cellText = string.Empty;
                        }
                        VarData.SetValue(cellText, rowNo + Max_Row, columnNo);
                    }
                }
                if (!premiumEnabled)
                    VarData.SetValue("Created with Datasly", Max_Row + addRows - 1, 0);
                // Unlike OpenView no text format is applied before the values are assigned.
                Microsoft.Office.Interop.Excel.Range c2 = (dataSheet.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range).Resize[VarData.GetLength(0), VarData.GetLength(1)];



                c2.Value = VarData;

                dataSheet.Application.ActiveWindow.SplitRow = 1;
                dataSheet.Application.ActiveWindow.FreezePanes = true;

                if (addRows > 0)
                {
                    Microsoft.Office.Interop.Excel.Range r2 = dataSheet.Cells[Max_Row + 1, 1] as Microsoft.Office.Interop.Excel.Range;
                    r2.Select();
                }

                Microsoft.Office.Interop.Excel.Range r1 = dataSheet.Range["A1", Common.Extensions.GetColumnLetter(Dataset.Variables.Count) + Max_Row.ToString()];

                r1.Font.Bold = true; //Bold Header row
                r1.WrapText = true;//Wrap Text 
                r1.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;

            }



            // The range spans the header row plus the longest variable's value count. For 100 values
            // it covers rows 1–101, which leaves out the spacer (102) and the footer (103).
            int lastRow = Dataset.Variables.Select(v => v.Values.Count).DefaultIfEmpty(0).Max() + 1;
            range1 = dataSheet.Range["A1", Common.Extensions.GetColumnLetterFixed(Dataset.Variables.Count) + lastRow];
            Worksheet pivotSheet = workBook.Worksheets.Add(After: dataSheet) as Worksheet;
            pivotSheet.Name = pivotTable1Name;
            destination1 = pivotSheet.Range["A2"];
            // The positional booleans are RowGrand, ColumnGrand, SaveData and HasAutoFormat. The
            // table is placed at A2 on the pivot sheet and named so it can be looked up on the
            // next line.
            workBook.PivotTableWizard(XlPivotTableSourceType.xlDatabase, range1, destination1, pivotTable1Name, true, true, true, true);
            pivotTable1 = pivotSheet.PivotTables(pivotTable1Name) as PivotTable;

            pivotTable1.Format(XlPivotFormatType.xlReport2);


            pivotTable1.InGridDropZones = false;
            pivotTable1.SmallGrid = false;
            pivotTable1.ShowTableStyleRowStripes = true;
            pivotTable1.TableStyle2 = "PivotStyleLight1";

            // The image goes behind both the data sheet and the pivot sheet.
            if (!premiumEnabled)
            {
                var assembly = Assembly.GetExecutingAssembly();

                using (var stream = assembly.GetManifestResourceStream("Data_Viewer.Resources.General.midalia_logo_300x58_transparent_more.png"))
                {
                    byte[] imagearray = new byte[stream.Length];
                    stream.Read(imagearray, 0, imagearray.Length);

                    var fileLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "logo.png");
                    System.IO.File.WriteAllBytes(fileLocation, imagearray);


                    dataSheet.SetBackgroundPicture(fileLocation);
                    pivotSheet.SetBackgroundPicture(fileLocation);
                }

            }



            excel.Calculation = XlCalculation.xlCalculationAutomatic;
            excel.ScreenUpdating = true;




        }

        /// <summary>
        /// Converts a 1-based column number to letters in base 26 without a zero digit. Example: 28
        /// gives modulo 1, "B", dividend (28 - 1) / 26 = 1; then modulo 0, "A", dividend 0; result
        /// "AB". Zero or negative input returns an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }


        /// <summary>
        /// Starts and immediately quits an Excel instance. Any exception, such as Excel not being
        /// installed, returns false. The COM reference is released so the probe does not hold the
        /// process.
        /// </summary>
        public bool CanOpen()
        {

            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                excelApp.Quit();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
            }
            catch
            {
                return false;
            }
            return true;
        }



    }
}
