/*
 * Turns two sets of dataset files into Excel workbooks, optionally lines up their columns and
 * sorts their rows, and saves them as two temporary workbooks for the comparison report. A hidden
 * Excel instance hosts both workbooks; the column headers of each sheet pair are read into
 * parallel lists that mirror every column move made on the sheets. Column alignment runs before
 * row sorting, so rows are sorted on the already aligned columns. Any exception ends the run: open
 * workbooks are closed, Excel quits, and the method returns false without opening a report.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;

using MSWord = Microsoft.Office.Interop.Word;
using MSExcel = Microsoft.Office.Interop.Excel;


namespace WordCompare
{
    public static partial class CompareDocs
    {
        #region Dataset compare functions

        public partial class FilesComparison
        {
            /// <summary>
            /// Returns true only when both workbooks were built, sorted as configured and saved,
            /// and the report step was started. Passing false keeps the progress form hidden, but
            /// progress updates are still sent to it.
            /// </summary>
            public bool CompareDatasetFiles(bool showprogressform = true)
            {
                // Set ComparisonEndedWithoutErrors variable to false until comparison has ended without errors
                ComparisonEndedWithoutErrors = false;

                // Set only in the catch block; it decides whether the report is opened after Excel
                // has been shut down.
                bool error = false;

                // Header name lists for the current sheet pair. They are filled per sheet and
                // cleared at the end of each sheet loop, so the names of one sheet never leak into
                // the next.
                List<string> excel1var = new List<string>();
                List<string> excel2var = new List<string>();
                List<string> commonExcelVar = new List<string>();

                // Create a Progress Report
                ProgressForm.FormProgress progressForm = new ProgressForm.FormProgress();
                if (showprogressform)
                    progressForm.Show(ProgressForm.FormProgress.ProgressBarType.Marquee, "Starting dataset comparison...");

                // Object with file's name to converted to Excel
                string pathToOpenExcel1 = "Dataset1.xlsx";
                // Both names are joined to the temp folder when saving, so each run overwrites the
                // previous run's files of the same name.
                string pathToOpenExcel2 = "Dataset2.xlsx";

                // Instance of Excel Application
                MSExcel.Application objAppExcel = new MSExcel.Application();
                // These start as null so the catch block can tell which workbooks actually exist
                // and still need closing.
                MSExcel.Workbook objBook1 = null;
                MSExcel.Workbook objBook2 = null;
                MSExcel.Worksheet activeSheet1 = null;
                MSExcel.Worksheet activeSheet2 = null;

                // Don't show Excel until necessary
                objAppExcel.Visible = false;

                try
                {
                    List<string> sasLibraryFiles1 = new List<string>();
                    List<string> sasLibraryFiles2 = new List<string>();

                    // The i-th entry of each list comes from the same comparison item, so the two
                    // libraries are converted with matching file orders.
                    for (int i = 0; i < ListFileComparison.Count; i++)
                    {
                        sasLibraryFiles1.Add(ListFileComparison[i].FileName1);
                    }

                    for (int i = 0; i < ListFileComparison.Count; i++)
                    {
                        sasLibraryFiles2.Add(ListFileComparison[i].FileName2);
                    }


                    // Report progress
                    int progress = 20;
                    progressForm.UpdateProgress(progress, "Converting folder 1 to Excel...");

                    // Each conversion returns a workbook held by the hidden Excel instance; a
                    // failure here lands in the catch with the workbook still null.
                    objBook1 = SAS.CsExcel.ConvertSasLibraryToExcelReturnWorkbook(DirPath1, sasLibraryFiles1);

                    // Report progress
                    progress = 40;
                    progressForm.UpdateProgress(progress, "Converting folder 2 to Excel...");

                    objBook2 = SAS.CsExcel.ConvertSasLibraryToExcelReturnWorkbook(DirPath2, sasLibraryFiles2);

                    progress = 60;
                    progressForm.UpdateProgress(progress, "Sorting variables...");

                    if (SortVariables)
                    {

                        // Sheets are paired by position: sheet i of the second workbook is assumed
                        // to hold the same dataset as sheet i of the first.
                        for (int i = 1; i <= objBook1.Sheets.Count; i++)
                        {

                            activeSheet1 = (MSExcel.Worksheet)objBook1.Worksheets[i];
                            activeSheet2 = (MSExcel.Worksheet)objBook2.Worksheets[i];

                            for (int j = 1; j <= activeSheet1.UsedRange.Columns.Count; j++)
                            {
                                // The header name is taken from row 1, or from row 2 when row 1 is
                                // empty. Names are upper-cased so matching ignores case, and a
                                // column empty in both rows adds no entry.
                                if (activeSheet1.Cells[1, j].Value is object && !string.IsNullOrEmpty(activeSheet1.Cells[1, j].Value.ToString()))
                                {
                                    excel1var.Add(activeSheet1.Cells[1, j].Value.ToString().ToUpper());
                                }
                                else if (activeSheet1.Cells[2, j].Value is object && !string.IsNullOrEmpty(activeSheet1.Cells[2, j].Value.ToString()))
                                {
                                    excel1var.Add(activeSheet1.Cells[2, j].Value.ToString().ToUpper());
                                }
                            }

                            for (int j = 1; j <= activeSheet2.UsedRange.Columns.Count; j++)
                            {
                                if (activeSheet2.Cells[1, j].Value is object && !string.IsNullOrEmpty(activeSheet2.Cells[1, j].Value.ToString()))
                                {
                                    excel2var.Add(activeSheet2.Cells[1, j].Value.ToString().ToUpper());
                                }
                                else if (activeSheet2.Cells[2, j].Value is object && !string.IsNullOrEmpty(activeSheet2.Cells[2, j].Value.ToString()))
                                {
                                    excel2var.Add(activeSheet2.Cells[2, j].Value.ToString().ToUpper());
                                }
                            }

                            // When every first-sheet name also exists in the second sheet, only
                            // the second sheet is rearranged to follow the first sheet's order.
                            if (excel1var.All(excel2var.Contains))
                            {
                                if (!excel1var.SequenceEqual(excel2var))
                                {
                                    // Example: with first names [A,B,C] and second names [B,C,A],
                                    // at j=0 A is found at index 2. That column is cut and
                                    // inserted before position 0, giving [A,B,C], and later
                                    // positions already match.
                                    for (int j = 0; j < excel1var.Count; j++)
                                    {
                                        int indexj = excel2var.IndexOf(excel1var[j]);
                                        if (j != indexj) // not at the right place
                                        {
                                            string fromCol = GetExcelColumnName(j);
                                            string toCol = GetExcelColumnName(indexj);

                                            // Whole-column ranges; the column at position indexj
                                            // is cut and inserted at position j, shifting the
                                            // columns from j onward right.
                                            MSExcel.Range fromRange = activeSheet2.Range[toCol + ":" + toCol];
                                            MSExcel.Range toRange = activeSheet2.Range[fromCol + ":" + fromCol];

                                            toRange.Insert(MSExcel.XlInsertShiftDirection.xlShiftToRight, fromRange.Cut());

                                            string var2 = excel2var[indexj];

                                            // The list is updated the same way as the sheet, so
                                            // later IndexOf calls return the column's current
                                            // position.
                                            excel2var.RemoveAt(indexj);
                                            excel2var.Insert(j, var2);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Intersect keeps the first list's order and drops duplicates, so
                                // the shared names are placed in first-sheet order at the front of
                                // both sheets.
                                IEnumerable<string> common = excel1var.Intersect(excel2var);

                                foreach (string commonVar in common)
                                {
                                    commonExcelVar.Add(commonVar);
                                }

                                // Example: first [A,X,B], second [B,Y,A], common [A,B]. At j=0
                                // sheet 2 moves A from 2 to 0, giving [A,B,Y]. At j=1 sheet 1
                                // moves B from 2 to 1, giving [A,B,X]; non-shared columns end up
                                // after the shared ones.
                                for (int j = 0; j < commonExcelVar.Count; j++)
                                {

                                    int indexj = excel1var.IndexOf(commonExcelVar[j]);
                                    int indexk = excel2var.IndexOf(commonExcelVar[j]);

                                    if (j != indexj) // not at the right place
                                    {
                                        string fromCol = GetExcelColumnName(j);
                                        string toCol = GetExcelColumnName(indexj);

                                        MSExcel.Range fromRange = activeSheet1.Range[toCol + ":" + toCol];
                                        MSExcel.Range toRange = activeSheet1.Range[fromCol + ":" + fromCol];
                                        toRange.Insert(MSExcel.XlInsertShiftDirection.xlShiftToRight, fromRange.Cut());

                                        string var1 = excel1var[indexj];
                                        excel1var.RemoveAt(indexj);
                                        excel1var.Insert(j, var1);
                                    }

                                    // The same move is applied independently to the second sheet,
                                    // using its own index for the shared name.
                                    if (j != indexk) // not at the right place
                                    {
                                        string fromCol = GetExcelColumnName(j);
                                        string toCol = GetExcelColumnName(indexk);

                                        MSExcel.Range fromRange = activeSheet2.Range[toCol + ":" + toCol];
                                        MSExcel.Range toRange = activeSheet2.Range[fromCol + ":" + fromCol];

                                        toRange.Insert(MSExcel.XlInsertShiftDirection.xlShiftToRight, fromRange.Cut());

                                        string var2 = excel2var[indexk];

                                        excel2var.RemoveAt(indexk);
                                        excel2var.Insert(j, var2);
                                    }
                                }
                            }

                            excel1var.Clear();
                            excel2var.Clear();
                            commonExcelVar.Clear();
                        }
                    }

                    // Report progress
                    progress = 80;
                    progressForm.UpdateProgress(progress, "Sorting Observations...");

                    // Rows are sorted only after any column alignment, so both sheets are sorted
                    // on columns in matching positions.
                    if (SortObservations)
                    {
                        for (int i = 1; i <= objBook1.Sheets.Count; i++)
                        {
                            activeSheet1 = (MSExcel.Worksheet)objBook1.Worksheets[i];
                            activeSheet2 = (MSExcel.Worksheet)objBook2.Worksheets[i];

                            // Passes run from the last column to the first, so the sort on the
                            // first column is applied last and sets the final row order.
                            for (int j = activeSheet1.UsedRange.Columns.Count; j >= 1; j--)
                            {
                                // The sort range starts at row 4 so the three header rows stay in
                                // place. It is rebuilt on each pass from the used range.
                                MSExcel.Range range1 = activeSheet1.Range[activeSheet1.UsedRange.Cells[4, 1], activeSheet1.UsedRange.SpecialCells(MSExcel.XlCellType.xlCellTypeLastCell)];
                                range1.Sort(range1.Columns[j], MSExcel.XlSortOrder.xlAscending);
                            }

                            for (int j = activeSheet2.UsedRange.Columns.Count; j >= 1; j--)
                            {
                                MSExcel.Range range2 = activeSheet2.Range[activeSheet2.UsedRange.Cells[4, 1], activeSheet2.UsedRange.SpecialCells(MSExcel.XlCellType.xlCellTypeLastCell)];
                                range2.Sort(range2.Columns[j], MSExcel.XlSortOrder.xlAscending);
                            }
                        }
                    }

                    // GetTempPath ends with a directory separator, so plain concatenation yields a
                    // file inside the temp folder.
                    objBook1.SaveAs(Path.GetTempPath() + pathToOpenExcel1);
                    objBook1.Close();
                    // Clearing the reference after closing keeps the catch block from closing this
                    // workbook a second time if a later step fails.
                    objBook1 = null;

                    objBook2.SaveAs(Path.GetTempPath() + pathToOpenExcel2);
                    objBook2.Close();
                    objBook2 = null;

                    // Excel is shut down before the report is opened; the saved files are the only
                    // result kept from this instance.
                    objAppExcel.Quit();
                }
                catch (Exception e)
                {
                    // Recording the failure lets the code after the try/catch skip the report and
                    // return false.
                    error = true;

                    CsConf.ShowMsg("An error has been encountered trying to compare datasets.\n\n" + e.Message);

                    // Only workbooks that were created and are still open are closed, so a failure during
                    // the first conversion does not call Close on null.
                    if (objBook1 != null)
                    {
                        objBook1.Close();
                    }
                    if (objBook2 != null)
                    {
                        objBook2.Close();
                    }

                    objAppExcel.Quit();
                }

                // On error the progress form is closed here, because no report step will follow to
                // use it.
                if (error)
                {
                    progressForm.CloseAndExist();
                    return false;
                }
                else
                {
                    // Report progress
                    int progress = 100;
                    progressForm.UpdateProgress(progress, "Comparing excel files...");

                    // The progress form is handed on to the report step instead of being closed
                    // here.
                    OpenDatasetComparisonReport(progressForm);

                    // Set only after the report step returns without throwing, so an exception
                    // there leaves the flag false.
                    ComparisonEndedWithoutErrors = true;
                    // Return true if method executes withouth errors
                    return true;
                } 
            }
        }

        #endregion
    }
}
