/*
 * Reads Excel workbooks into data files and writes data files back out as workbooks, using the
 * NPOI library. Reading turns each sheet that has rows into one dataset: rows become observations,
 * columns become variables named by column index, and the fullest row sets each column's type.
 * Writing builds a new workbook in memory with one sheet per dataset and maps each variable type
 * to a cell type. The workbook is written to the stream only at the end. Both paths need a
 * FileStream, because the file extension picks the workbook format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Common;
using CommonWPF.Views.Messages;
using Data_Viewer.ViewModels.Windows;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Data_Viewer.IO
{
    public class ExcelFileIO : DataFileIO
    {
        public ExcelFileIO()
        {
            SupportedInputFiles = new[] { ".xlsx", ".xlsm", ".xls", ".xlt" };
            SupportedOutputFiles = SupportedInputFiles;
            Name = "Excel";
            MultiSupport = true;
        }

        public override DataFile ReadDataFile(Stream Stream, Boolean LoadPartial)
        {
            // Only a FileStream carries a file name, and the name is needed to pick the format
            // from its extension; any other stream type throws NotSupportedException.
            FileStream fs = Stream as FileStream;
            if (fs == null)
            {
                throw new NotSupportedException();
            }
            FileInfo fi = new FileInfo(fs.Name);

            IWorkbook workbook;
            // The extension is lowered first, so ".XLSX" acts as ".xlsx". Only .xlsx and .xlsm
            // open in the XML format; .xls, .xlt and any other extension open in the binary
            // format.
            switch (fi.Extension.ToLower())
            {
                case ".xlsm":
                case ".xlsx":
                    workbook = new XSSFWorkbook(fs);
                    break;
                default:
                    workbook = new HSSFWorkbook(fs);
                    break;
            }

            var olist = new List<ExcelDataset>();

            for (var i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);

                // A sheet with no physical rows yields no dataset, so the dataset count can be
                // lower than the sheet count.
                if (sheet.PhysicalNumberOfRows == 0)
                    continue;

                var rows = new List<IRow>();
                IRow maxRow = null;
                int columns = 0;
                // The loop runs from FirstRowNum to LastRowNum, and null rows are skipped, so gaps
                // in the sheet are closed up.
                for (var j = 0; j <= sheet.LastRowNum - sheet.FirstRowNum; j++)
                {
                    var row = sheet.GetRow(j + sheet.FirstRowNum);
                    if (row == null)
                        continue;
                    // The row with the most physical cells sets the type of every column; on a tie
                    // the earlier row wins. The columns reach to the last cell of any row.
                    if (maxRow == null || row.PhysicalNumberOfCells > maxRow.PhysicalNumberOfCells)
                        maxRow = row;
                    // LastCellNum is one past the last cell index, so a row whose last cell sits
                    // at index 2 gives 3 columns.
                    columns = Math.Max(columns, row.LastCellNum);

                    rows.Add(row);
                }

                // If every row in range came back null, the sheet is skipped like an empty one.
                if (rows.Count == 0)
                    continue;

                var varlist = new Variable[columns];
                for (var j = 0; j < varlist.Length; j++)
                {
                    // The name comes from the column index, not from any header row; a header row
                    // is read as ordinary data.
                    varlist[j] = new Variable(Common.Extensions.GetColumnLetter(j));
                    // A cell that maxRow lacks gives null here and falls through to String, as do
                    // formula, blank, error and text cells.
                    switch (maxRow.GetCell(j)?.CellType)
                    {
                        case CellType.Numeric:
                            varlist[j].Type = VariableType.Number;
                            break;
                        case CellType.Boolean:
                            varlist[j].Type = VariableType.Dichotomous;
                            break;
                        default:
                            varlist[j].Type = VariableType.String;
                            break;
                    }
                }

                for (var j = 0; j < rows.Count; j++)
                {
                    // Cell k of the row is the value of column k. A cell missing from the row (a
                    // gap, or past the end of a short row) or blank is the missing value, so every
                    // column holds exactly one value per observation.
                    for (var k = 0; k < varlist.Length; k++)
                    {
                        var cell = rows[j].GetCell(k);
                        switch (cell?.CellType)
                        {
                            case null:
                            case CellType.Blank:
                                // Negative infinity is the missing value. The index j counts
                                // observations after null rows were closed up, so it can differ
                                // from the sheet row number.
                                varlist[k].Values.Add(new VariableContent(double.NegativeInfinity, j));
                                break;
                            case CellType.Numeric:
                                varlist[k].Values.Add(new VariableContent(cell.NumericCellValue, j));
                                break;
                            case CellType.Boolean:
                                varlist[k].Values.Add(new VariableContent(cell.BooleanCellValue, j));
                                break;
                            // A formula cell stores its formula text, not its computed result.
                            // When reading the formula fails to parse, the cell's string value is
                            // used, or the missing value if that is null.
                            case CellType.Formula:
                                try
                                {
                                    varlist[k].Values.Add(new VariableContent(cell.CellFormula, j));
                                }
                                catch (NPOI.SS.Formula.FormulaParseException)
                                {
                                    varlist[k].Values.Add(new VariableContent(cell.StringCellValue ?? (object)double.NegativeInfinity, j));
                                }
                                break;
                            case CellType.Error:
                                // The error code itself is stored as the value.
                                varlist[k].Values.Add(new VariableContent(cell.ErrorCellValue, j));
                                break;
                            default:
                                varlist[k].Values.Add(new VariableContent(cell.StringCellValue ?? (object)double.NegativeInfinity, j));
                                break;
                        }
                    }
                }

                // The dataset takes the sheet's name.
                olist.Add(new ExcelDataset(sheet.SheetName, varlist));

            }


            return new DataFile(fi.Name, fi.FullName, olist.ToArray());

        }

        /// <summary>
        /// This overload and the remaining read overloads throw NotSupportedException. Only the
        /// whole-file read above works for Excel.
        /// </summary>
        public override DataFile ReadDataFile(Stream Stream, out long Position, Boolean LoadPartial = false)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadDataFile(Stream Stream, out Tuple<RDotNet.DataFrame, RDotNet.CharacterMatrix> Data, Boolean LoadPartial = false)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, Int32 FromIndex, Int32 ToIndex)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, Stream Reader, Int64 Position, out Int64 NewPosition, String DatasetName, Int32 LoadCount)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, System.Data.DataTable DataTable)
        {
            throw new NotSupportedException();
        }

        public override DataFile ReadRemainingDataFile(DataFile LoadedData, String ObjectName, RDotNet.DataFrame DataFrame, RDotNet.CharacterMatrix Matrix, Int32 FromIndex, Int32 LoadCount)
        {
            throw new NotSupportedException();
        }

        public override void WriteDataFile(DataFile File, Stream Stream)
        {
            // As in reading, the extension of the FileStream's name picks the workbook format.
            FileStream fs = Stream as FileStream;
            if (fs == null)
            {
                throw new NotSupportedException();
            }
            FileInfo fi = new FileInfo(fs.Name);

            IWorkbook workbook;
            switch (fi.Extension.ToLower())
            {
                case ".xlsm":
                case ".xlsx":
                {
                    // The workbook starts empty and the existing file is never read, so the output
                    // holds only the datasets of File.
                    workbook = new XSSFWorkbook();
                    break;
                }

                default:
                {
                    workbook = new HSSFWorkbook();
                    break;
                }
            }

            for (Int32 i = 0; i < File.Datasets.Count; i++)
            {
                ISheet sheet = workbook.CreateSheet(File.Datasets[i].Name);
                // The check runs again for every dataset. The account counts as valid while the
                // premium expiry lies after now, and always when the build is not commercial.
                var validAccount = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;

                Boolean continueExecution = true;

                if (!validAccount)
                {
                    // The dialog runs on the UI thread through the dispatcher. Invoke blocks until
                    // the user answers, so continueExecution is set before it is tested below.
                    // Button 0 opens a web page and stops, button 2 stops, and button 1 continues.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        int result = MessageDialog.Show(title: "Info", content: @"The free version of Datasly will show a text overlay on your data views.",
                            buttons: new[] { "Learn more", "Continue", "Cancel" });
                        if (result == 0)
                        {
                            Process.Start("https://vendor.example/datasly#pricing");
                            continueExecution = false;
                        }

                        if (result == 2)
                        {
                            continueExecution = false;
                        }
                    }
                    );
                }

                // Returning here skips the final Write, so nothing is written to the stream, not
                // even sheets already filled.
                if (!continueExecution)
                    return;

                // Observations sets the row count. A variable with fewer values is padded with the
                // missing value, and values past that count are dropped. No header row is written,
                // so data starts at row 0.
                Int32 n = File.Datasets[i].Observations;
                for (Int32 j = 0; j < n; j++)
                {
                    IRow row = sheet.CreateRow(j);

                    for (Int32 k = 0; k < File.Datasets[i].Variables.Count; k++)
                    {
                        CellType type;
                        switch (File.Datasets[i].Variables[k].Type)
                        {
                            case VariableType.Dichotomous:
                                type = CellType.Boolean;
                                break;
                            case VariableType.Number:
                                type = CellType.Numeric;
                                break;
                            default:
                                type = CellType.String;
                                break;
                        }

                        // The value is dynamic so that SetCellValue picks its overload from the
                        // runtime type of Content, such as double, bool or string.
                        dynamic value = File.Datasets[i].Variables[k].Values.Count <= j ? double.NegativeInfinity : File.Datasets[i].Variables[k].Values[j].Content;
                        // The missing value is written as an empty string instead of negative
                        // infinity.
                        if (value is double)
                            if (double.IsNegativeInfinity(value))
                                value = string.Empty;

                        ICell cell = row.CreateCell(k, type);
        
                        try
                        {
                            // If setting the value throws in a numeric column, the cell is created
                            // again as a string cell holding value.ToString(). In other columns
                            // the exception is swallowed and the cell stays as created.
                            cell.SetCellValue(value);
                        }
                        catch
                        {
                            if (type == CellType.Numeric)
                            {
                                cell = row.CreateCell(k, CellType.String);
                                cell.SetCellValue(value.ToString());
                            }
                        }
                    }
                }

                // When the account is not valid, a text line goes two rows below the data, so 10
                // observations put it at row index 12. An embedded PNG is also anchored at the
                // top-left cell.
                if (!validAccount)
                {
                    var row2 = sheet.CreateRow(n + 2);
                    var cell2 = row2.CreateCell(0, CellType.String);
                    cell2.SetCellValue($"Created with Datasly");

                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    using (Stream stream = _assembly.GetManifestResourceStream("Data_Viewer.Resources.General.midalia_logo_300x58_transparent.png"))
                    {
                        // The resource is read into a buffer sized to the stream length and added
                        // to the workbook. The returned index ties the picture to the drawing.
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        int pictureIdx = workbook.AddPicture(bytes, NPOI.SS.UserModel.PictureType.PNG);

                        ICreationHelper helper = workbook.GetCreationHelper();
                        IDrawing drawing = sheet.CreateDrawingPatriarch();
                        IClientAnchor anchor = helper.CreateClientAnchor();
                        anchor.Col1 = 0;
                        anchor.Row1 = 0;
                        IPicture picture = drawing.CreatePicture(anchor, pictureIdx);
                        // Resize sets the picture to its own size from the anchor corner, so it
                        // covers the first rows of the sheet.
                        picture.Resize();
                    }
                }
            }
            // The workbook is written once, after every sheet has been filled. A file opened for
            // writing keeps its old length, so it is emptied first.
            fs.SetLength(0);
            // Stream and fs are the same object, so the workbook fills the file that was just
            // emptied.
            workbook.Write(Stream);
        }
    }
}
