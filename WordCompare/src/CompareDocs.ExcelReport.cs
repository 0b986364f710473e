/*
 * Builds an Excel workbook that summarizes a batch of document comparisons, after first reading
 * each comparison's diff document in Word to count its revisions. The method makes two passes over
 * the shared ListFileComparison. The first pass fills each comparison's Diff object with file
 * sizes, total revisions and revisions per page. The second pass writes one worksheet for each
 * file type that has comparisons, reading those same Diff values and the ExcludedFiles list. The
 * second pass runs only if the first finished without any error, and progress moves from 35 to 95
 * percent in the first pass and from 95 toward 100 in the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using ProgressForm;
using System.Data;

namespace WordCompare
{
    public static partial class CompareDocs
    {
        public partial class FilesComparison
        {
            /// <summary>Generates an Excel report to compare a list of files, with hyperlink to open the diff file </summary>
            /// <returns>Returns true when OK, false when an error occurred</returns>
            public bool GenerateExcelComparisonReport(string reportpath, FormProgress progress = null)
            {
                // The path is kept in CompReportPath so that the later SaveAs call and the error
                // messages all use the same value.
                CompReportPath = reportpath;

                // Any existing report is deleted first, so SaveAs later finds no file of the same
                // name. If the delete fails, the method warns, closes the progress form and
                // returns false before any Word or Excel instance is started.
                if (File.Exists(CompReportPath))
                {
                    try
                    {
                        File.Delete(CompReportPath);
                    }
                    catch (Exception err)
                    {
                        CsConf.ShowWarning($"The file '{CompReportPath}' cannot be deleted, so it will not be created.");
                        progress?.CloseAndExist();
                        return false;
                    }
                }

                // errorOccurred becomes true on any caught failure in either pass. Once it is set
                // during the first pass, the Excel pass is skipped entirely, even if the user
                // chose to continue with the remaining files.
                bool errorOccurred = false;
                int indexFile = 0;
                foreach (var comparison in ListFileComparison)
                {
                    // Declared outside the inner try so that its finally block can quit Word. A
                    // new Word instance is started and quit for every comparison.
                    Microsoft.Office.Interop.Word.Application myWordApp = null;
                    try
                    {
                        // The counter is advanced before any work, so the progress step treats the
                        // current file as done.
                        indexFile++;

                        // Maps the file index onto the 35 to 95 range with integer arithmetic.
                        // With 4 files and the third file: 100*3/4 = 75, then 75*60/100 = 45, plus
                        // 35 gives 80. When the index equals the count the result is 100*60/100 +
                        // 35 = 95.
                        int percentage = (100 * indexFile / ListFileComparison.Count) * 60 / 100 + 35;
                        progress?.UpdateProgress(percentage, string.Format("Analysing differences for file {0} ({1} on {2})...", comparison.FileName1, indexFile, ListFileComparison.Count));

                        // The sizes come from the two compared files, not from the diff document.
                        // FileInfo.Length throws when a file does not exist, and that failure
                        // lands in the outer catch.
                        var fileinfo = new FileInfo(comparison.FilePath1);
                        comparison.Diff.FilePath1Size = fileinfo.Length;
                        fileinfo = new FileInfo(comparison.FilePath2);
                        comparison.Diff.FilePath2Size = fileinfo.Length;

                        // Open diff file with Word
                        // Using Word to open the file, because Excel is not able to open files with column width > 255 characters!!

                        myWordApp = new Microsoft.Office.Interop.Word.Application();
                        try
                        {
                            Documents myDocSuite = myWordApp.Documents;
                            // The diff document is opened without the repair dialog so that no
                            // prompt interrupts the batch. Its tracked revisions are what gets
                            // counted below.
                            var openedFile = myDocSuite.OpenNoRepairDialog(comparison.Diff.DiffReportPath);

                            // Analyze revision (differences and created/deleted paragraphs)

                            if (comparison.FileType1 == CompareDocs.FileComparison.FileType.rtf || comparison.FileType2 == CompareDocs.FileComparison.FileType.rtf)
                            {
                                // iDiff counts every revision visited, including skipped and
                                // ignored ones, so it caps this loop at the first 100 revisions.
                                int iDiff = 0;
                                foreach (Revision rev in openedFile.Revisions)
                                {
                                    iDiff++;

                                    // On the 101st revision the loop stops and the total is
                                    // replaced by Word's full revision count. That count covers
                                    // every revision type, including any the filter below would
                                    // skip, while the per-page table keeps only what was counted
                                    // among the first 100.
                                    if (iDiff > 100)
                                    {
                                        comparison.Diff.TotalNumberOfDiff = openedFile.Revisions.Count;
                                        break;
                                    }

                                    // Ignore differences on .SAS programs (because it's a rtf file with code syntax coloration)
                                    if (comparison.Diff.IgnoreDiffInProgramLine)
                                    {
                                        if (rev.Type == WdRevisionType.wdRevisionInsert || rev.Type == WdRevisionType.wdRevisionDelete)
                                        {
                                            // Selecting the revision range and expanding the
                                            // selection to the whole line lets the test below read
                                            // the full line. Only the selection moves; the
                                            // document text is not edited.
                                            rev.Range.Select();
                                            myWordApp.Selection.Expand(WdUnits.wdLine);  // Expand to the end of the line
                                            string selectedText = myWordApp.Selection.Text;
                                            // Only inserted or deleted lines are tested, and the
                                            // test runs on the whole line, not just the revision
                                            // text. A line counts as a program line when its
                                            // lowercased text contains ".sas". Such a line is then
                                            // skipped if it also holds a stamp shaped like
                                            // "15JAN2020": a first digit of 0 to 3, one more
                                            // digit, an upper-case three-letter month, then four
                                            // digits. Skipped revisions are not counted in the
                                            // total or in the per-page table.
                                            if (selectedText.ToLower().Contains(".sas"))
                                            {
                                                if (Regex.Matches(selectedText, @"[0-3][0-9](JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC)\d{4}").Count > 0)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    // Style and style-definition revisions are left out of both
                                    // the per-page table and the total. Every other type,
                                    // including property-change types, is counted in this branch.
                                    if (rev.Type != WdRevisionType.wdRevisionStyle && rev.Type != WdRevisionType.wdRevisionStyleDefinition)  // Only considering real differences
                                    {
                                        // The page used is the one where the revision range ends.
                                        // For three revisions ending on pages 3, 3 and 5, the
                                        // table becomes {3: 2, 5: 1} and the total grows by 3.
                                        int nbPage = rev.Range.get_Information(WdInformation.wdActiveEndPageNumber);
                                        // Mean number of diff per page with diff
                                        if (comparison.Diff.NumberOfDiffPerPage.ContainsKey(nbPage))
                                        {
                                            // An existing page entry is incremented, and the else
                                            // branch creates the entry the first time a page is
                                            // seen.
                                            comparison.Diff.NumberOfDiffPerPage[nbPage] = comparison.Diff.NumberOfDiffPerPage[nbPage] + 1;
                                        }
                                        else
                                        {
                                            comparison.Diff.NumberOfDiffPerPage[nbPage] = 1;
                                        }
                                        // Calculating total number of diff
                                        comparison.Diff.TotalNumberOfDiff++;
                                    }
                                }
                            }
                            else
                            {
                                // Get total number of diff between the 2 files
                                comparison.Diff.TotalNumberOfDiff = 0;
                                // Six formatting-only revision types are excluded here, a wider
                                // set than the rtf branch excludes. Insertions, deletions and all
                                // other types are counted, with no per-page table and no
                                // 100-revision limit.
                                var ignore = new List<WdRevisionType>() { WdRevisionType.wdRevisionParagraphProperty, WdRevisionType.wdRevisionProperty, WdRevisionType.wdRevisionSectionProperty, WdRevisionType.wdRevisionStyle, WdRevisionType.wdRevisionStyleDefinition, WdRevisionType.wdRevisionTableProperty };
                                foreach (Revision rev in openedFile.Revisions)
                                {
                                    if (!ignore.Contains(rev.Type))
                                    {
                                        comparison.Diff.TotalNumberOfDiff++;
                                    }
                                }
                            }

                            // Close diff file previously opened with Word
                            openedFile.Close(false);
                        }
                        catch (Exception err)
                        {
                            errorOccurred = true;
                            // Any failure while opening or reading the diff document marks the run
                            // as failed and asks whether to go on. Any answer other than Yes stops
                            // the whole loop, and Yes moves on to the next comparison. In both
                            // cases the finally block still quits this Word instance.
                            if (CsConf.ShowMsgYesNo($"An error has been encountered trying to get comparison results from file {comparison.Diff.DiffReportPath}. Continue?\n{err.Message}") != DialogResult.Yes)
                            {
                                break;
                            }
                            continue;
                        }
                        finally
                        {
                            // Quits this comparison's Word instance without saving changes.
                            // Because it sits in finally, it also runs when the catch above breaks
                            // or continues.
                            if (myWordApp != null)
                            {
                                myWordApp.Quit(false);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Catches failures outside the Word reading, such as a missing compared
                        // file or Word failing to start. The prompt, and the break on any answer
                        // other than Yes, match the inner catch.
                        errorOccurred = true;
                        if (CsConf.ShowMsgYesNo($"An error has been encountered trying to get comparison results from file {comparison.Diff.DiffReportPath}. Continue?\n{err.Message}") != DialogResult.Yes)
                        {
                            break;
                        }
                    }
                }


                // The workbook is built only when every comparison was read without error, because
                // its rows use the Diff values filled above.
                if (!errorOccurred)
                {
                    // Save Excel report
                    var myExcelApp = new Microsoft.Office.Interop.Excel.Application();
                    // Excel runs hidden, and a new workbook is added with Excel's default number
                    // of sheets. Any sheets still missing are added on demand below.
                    myExcelApp.Visible = false;
                    var srcWorkBook = myExcelApp.Workbooks.Add();

                    try
                    {
                        // Create Tab with rtf
                        int tabIndex = 0;
                        // A tab is only created for a file type that has at least one comparison,
                        // decided by FileType1. tabIndex is shared by all three blocks, so tabs
                        // are numbered in the order rtf, sas, sas7bdat, skipping absent types.
                        if (ListFileComparison.Count(f => f.FileType1 == FileComparison.FileType.rtf) > 0)
                        {
                            // tabIndex is one-based, matching the Worksheets collection. Sheets
                            // are added until the workbook has at least tabIndex of them, so a
                            // workbook that starts with one sheet still gets its second and third
                            // tabs.
                            tabIndex++;
                            while (srcWorkBook.Worksheets.Count < tabIndex)
                            {
                                srcWorkBook.Worksheets.Add();
                            }
                            // The sheet is fetched by position, and the cast gives typed access to
                            // Name, Cells and Hyperlinks.
                            var src = (Microsoft.Office.Interop.Excel.Worksheet)srcWorkBook.Worksheets[tabIndex];
                            src.Name = "RTF diff report";

                            // Columns start at B (column 2), and each one follows the previous, so
                            // the RTF tab uses B through L: files and diff link, diff counts, file
                            // sizes, then page counts. Reordering columns means changing only
                            // these offsets.
                            int colFile1 = 2;
                            int colFile2 = colFile1 + 1;
                            int colFileDiff = colFile2 + 1;
                            int colNbDiff = colFileDiff + 1;
                            int colMeanNbDiffPerPage = colNbDiff + 1;
                            int colFileSizeChange = colMeanNbDiffPerPage + 1;
                            int colFileSize1 = colFileSizeChange + 1;
                            int colFileSize2 = colFileSize1 + 1;
                            int colFilePageChange = colFileSize2 + 1;
                            int colFilePageSize1 = colFilePageChange + 1;
                            int colFilePageSize2 = colFilePageSize1 + 1;
                            // Row 2 holds the headers and data starts at row 3, because rowStart
                            // is advanced before each row is written.
                            int rowStart = 2;
                            src.Cells[rowStart, colFile1].Value2 = "File 1";
                            src.Cells[rowStart, colFile2].Value2 = "File 2";
                            src.Cells[rowStart, colFileDiff].Value2 = "Diff document";
                            src.Cells[rowStart, colNbDiff].Value2 = "Total number of diff";
                            src.Cells[rowStart, colMeanNbDiffPerPage].Value2 = "Mean number of diff per page with diff";
                            src.Cells[rowStart, colFileSizeChange].Value2 = "Percent changes of diff in file size";
                            src.Cells[rowStart, colFileSize1].Value2 = "File size 1";
                            src.Cells[rowStart, colFileSize2].Value2 = "File size 2";
                            src.Cells[rowStart, colFilePageChange].Value2 = "Changes in total page number";
                            src.Cells[rowStart, colFilePageSize1].Value2 = "Pages of file 1";
                            src.Cells[rowStart, colFilePageSize2].Value2 = "Pages of file 2";
                            // The header range runs from the first to the last column, so bold
                            // text, wrapping and row height apply to the whole header row.
                            var tmpHeaderRange = src.Range[src.Cells[rowStart, colFile1], src.Cells[rowStart, colFilePageSize2]];
                            tmpHeaderRange.Font.Bold = true;
                            tmpHeaderRange.WrapText = true;
                            tmpHeaderRange.Rows.AutoFit();

                            int iFile = 0;
                            // Rows are chosen by FileType1 only and sorted by total revisions,
                            // highest first, so the most changed pairs appear at the top.
                            foreach (FileComparison comparison in ListFileComparison.Where(f => f.FileType1 == FileComparison.FileType.rtf).OrderByDescending(d => d.Diff.TotalNumberOfDiff))
                            {
                                iFile++;

                                // Maps onto 95 to 100, but divides by the count of all
                                // comparisons, not just those on this tab. With 10 comparisons of
                                // which 4 are rtf, the fourth row gives 100*4/10 = 40, then
                                // 40*5/100 = 2, plus 95 gives 97.
                                int percentage = (100 * iFile / ListFileComparison.Count) * 5 / 100 + 95;
                                progress?.UpdateProgress(percentage, "Creating Excel diff report...");

                                rowStart++;
                                // Each file cell is a hyperlink to the file's full path that
                                // displays only the file's name. The third link opens the diff
                                // document.
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile1], comparison.FilePath1, TextToDisplay: comparison.FileName1);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile2], comparison.FilePath2, TextToDisplay: comparison.FileName2);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFileDiff], comparison.Diff.DiffReportPath, TextToDisplay: "Open diff"); ;
                                src.Cells[rowStart, colNbDiff].Value2 = comparison.Diff.TotalNumberOfDiff;
                                // The mean is written as text with at most two decimals, so 2.456
                                // becomes "2.46", 0.5 becomes ".5", and zero leaves the cell
                                // empty.
                                src.Cells[rowStart, colMeanNbDiffPerPage].Value2 = comparison.Diff.MeanNumberOfDiffPerPageWithDiff.ToString("#.##");
                                // Each optional value is written only when it is set, so a null
                                // leaves its cell blank.
                                if (comparison.Diff.PercentChangeFileSize != null) { src.Cells[rowStart, colFileSizeChange].Value2 = comparison.Diff.PercentChangeFileSize; };
                                if (comparison.Diff.FilePath1Size != null) { src.Cells[rowStart, colFileSize1].Value2 = comparison.Diff.FilePath1Size; };
                                if (comparison.Diff.FilePath2Size != null) { src.Cells[rowStart, colFileSize2].Value2 = comparison.Diff.FilePath2Size; };
                                if (comparison.Diff.ChangeNumPages != null) { src.Cells[rowStart, colFilePageChange].Value2 = comparison.Diff.ChangeNumPages; };
                                if (comparison.Diff.File1NumPages != null) { src.Cells[rowStart, colFilePageSize1].Value2 = comparison.Diff.File1NumPages; };
                                if (comparison.Diff.File2NumPages != null) { src.Cells[rowStart, colFilePageSize2].Value2 = comparison.Diff.File2NumPages; };
                            }
                            // Moving down two rows leaves one blank row between the table and the
                            // excluded-files section.
                            rowStart += 2;

                            // Adding Excluded Files
                            if (ExcludedFiles.Count(f => f.FileType1 == FileComparison.FileType.rtf) > 0)
                            {
                                // The excluded section lists names only, with no links or counts,
                                // under a bold label in column B.
                                src.Cells[rowStart, colFile1].Value2 = "Excluded Files (larger than 15 MB)";
                                var tmpExcludedRange = src.Cells[rowStart, colFile1];
                                tmpExcludedRange.Font.Bold = true;
                                tmpExcludedRange.Rows.AutoFit();
                                foreach (var file in ExcludedFiles.Where(f => f.FileType1 == FileComparison.FileType.rtf))
                                {
                                    rowStart++;
                                    // An empty name leaves its cell blank, so a row may show only
                                    // one of the two names.
                                    if (file.FileName1 != "")
                                    {
                                        src.Cells[rowStart, colFile1].Value2 = file.FileName1;
                                    }
                                    if (file.FileName2 != "")
                                    {
                                        src.Cells[rowStart, colFile2].Value2 = file.FileName2;
                                    }
                                }
                            }

                            // Set up filter
                            try
                            {
                                // Calling AutoFilter on the header cell filters the block of
                                // filled cells around it, which covers the header and data rows.
                                // The blank row before the excluded section keeps that section
                                // outside the block, and a failure is ignored so the report is
                                // still saved without a filter.
                                src.Cells[2, colNbDiff].AutoFilter();
                            }
                            catch (Exception)
                            {
                                // Cannot use filter when a cell is merged !!
                            }
                            // autofit on columns
                            src.Cells[1, colFile1].EntireColumn.AutoFit();
                            src.Cells[1, colFile2].EntireColumn.AutoFit();
                            src.Cells[1, colFileDiff].EntireColumn.AutoFit();
                            src.Cells[1, colNbDiff].EntireColumn.AutoFit();
                            src.Cells[1, colMeanNbDiffPerPage].EntireColumn.AutoFit();
                            src.Cells[1, colFileSizeChange].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize1].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize2].EntireColumn.AutoFit();
                            src.Cells[1, colFilePageChange].EntireColumn.AutoFit();
                            src.Cells[1, colFilePageSize1].EntireColumn.AutoFit();
                            src.Cells[1, colFilePageSize2].EntireColumn.AutoFit();
                        }

                        // Create Tab with sas
                        if (ListFileComparison.Count(f => f.FileType1 == FileComparison.FileType.sas) > 0)
                        {
                            // Same sheet logic as the rtf tab: this becomes the first tab when
                            // there are no rtf comparisons, and the second otherwise.
                            tabIndex++;
                            while (srcWorkBook.Worksheets.Count < tabIndex)
                            {
                                srcWorkBook.Worksheets.Add();
                            }
                            var src = (Microsoft.Office.Interop.Excel.Worksheet)srcWorkBook.Worksheets[tabIndex];
                            src.Name = "SAS diff report";

                            // The SAS layout has seven columns, B through H, with no per-page mean
                            // and no page-count columns.
                            int colFile1 = 2;
                            int colFile2 = colFile1 + 1;
                            int colFileDiff = colFile2 + 1;
                            int colNbDiff = colFileDiff + 1;
                            int colFileSizeChange = colNbDiff + 1;
                            int colFileSize1 = colFileSizeChange + 1;
                            int colFileSize2 = colFileSize1 + 1;
                            int rowStart = 2;
                            src.Cells[rowStart, colFile1].Value2 = "File 1";
                            src.Cells[rowStart, colFile2].Value2 = "File 2";
                            src.Cells[rowStart, colFileDiff].Value2 = "Diff document";
                            src.Cells[rowStart, colNbDiff].Value2 = "Total number of diff";
                            src.Cells[rowStart, colFileSizeChange].Value2 = "Percent changes of diff in file size";
                            src.Cells[rowStart, colFileSize1].Value2 = "File size 1";
                            src.Cells[rowStart, colFileSize2].Value2 = "File size 2";
                            var tmpHeaderRange = src.Range[src.Cells[rowStart, colFile1], src.Cells[rowStart, colFileSize2]];
                            tmpHeaderRange.Font.Bold = true;
                            tmpHeaderRange.WrapText = true;
                            tmpHeaderRange.Rows.AutoFit();

                            int iFile = 0;
                            // Same selection and ordering as the rtf tab, with rows chosen where
                            // FileType1 is sas.
                            foreach (FileComparison comparison in ListFileComparison.Where(f => f.FileType1 == FileComparison.FileType.sas).OrderByDescending(d => d.Diff.TotalNumberOfDiff))
                            {
                                iFile++;

                                // Same progress formula as the rtf tab. It starts again from 95 on
                                // this tab because iFile is local to each tab.
                                int percentage = (100 * iFile / ListFileComparison.Count) * 5 / 100 + 95;
                                progress?.UpdateProgress(percentage, "Creating Excel diff report...");

                                rowStart++;
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile1], comparison.FilePath1, TextToDisplay: comparison.FileName1);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile2], comparison.FilePath2, TextToDisplay: comparison.FileName2);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFileDiff], comparison.Diff.DiffReportPath, TextToDisplay: "Open diff"); ;
                                src.Cells[rowStart, colNbDiff].Value2 = comparison.Diff.TotalNumberOfDiff;
                                if (comparison.Diff.PercentChangeFileSize != null) { src.Cells[rowStart, colFileSizeChange].Value2 = comparison.Diff.PercentChangeFileSize; };
                                if (comparison.Diff.FilePath1Size != null) { src.Cells[rowStart, colFileSize1].Value2 = comparison.Diff.FilePath1Size; };
                                if (comparison.Diff.FilePath2Size != null) { src.Cells[rowStart, colFileSize2].Value2 = comparison.Diff.FilePath2Size; };
                            }
                            // Leaves one blank row before the excluded section, as on the rtf tab.
                            rowStart += 2;

                            // Adding Excluded Files
                            if (ExcludedFiles.Count(f => f.FileType1 == FileComparison.FileType.sas) > 0)
                            {
                                // Only excluded entries whose FileType1 is sas are listed on this
                                // tab.
                                src.Cells[rowStart, colFile1].Value2 = "Excluded Files (larger than 15 MB)";
                                var tmpExcludedRange = src.Cells[rowStart, colFile1];
                                tmpExcludedRange.Font.Bold = true;
                                tmpExcludedRange.Rows.AutoFit();
                                foreach (var file in ExcludedFiles.Where(f => f.FileType1 == FileComparison.FileType.sas))
                                {
                                    rowStart++;
                                    if (file.FileName1 != "")
                                    {
                                        src.Cells[rowStart, colFile1].Value2 = file.FileName1;
                                    }
                                    if (file.FileName2 != "")
                                    {
                                        src.Cells[rowStart, colFile2].Value2 = file.FileName2;
                                    }
                                }
                            }

                            // Set up filter
                            try
                            {
                                // The filter is set up as on the rtf tab, and a failure is
                                // ignored.
                                src.Cells[2, colNbDiff].AutoFilter();
                            }
                            catch (Exception)
                            {
                                // Cannot use filter when a cell is merged !!
                            }
                            // autofit on columns
                            src.Cells[1, colFile1].EntireColumn.AutoFit();
                            src.Cells[1, colFile2].EntireColumn.AutoFit();
                            src.Cells[1, colFileDiff].EntireColumn.AutoFit();
                            src.Cells[1, colNbDiff].EntireColumn.AutoFit();
                            src.Cells[1, colFileSizeChange].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize1].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize2].EntireColumn.AutoFit();
                        }

                        // Create Tab with sas7bdat
                        if (ListFileComparison.Count(f => f.FileType1 == FileComparison.FileType.sas7bdat) > 0)
                        {
                            // This is the last possible tab, and its position is 1, 2 or 3
                            // depending on how many earlier types had comparisons.
                            tabIndex++;
                            while (srcWorkBook.Worksheets.Count < tabIndex)
                            {
                                srcWorkBook.Worksheets.Add();
                            }
                            var src = (Microsoft.Office.Interop.Excel.Worksheet)srcWorkBook.Worksheets[tabIndex];
                            src.Name = "SAS7BDAT diff report";

                            // Same seven-column layout as the SAS tab, from B through H.
                            int colFile1 = 2;
                            int colFile2 = colFile1 + 1;
                            int colFileDiff = colFile2 + 1;
                            int colNbDiff = colFileDiff + 1;
                            int colFileSizeChange = colNbDiff + 1;
                            int colFileSize1 = colFileSizeChange + 1;
                            int colFileSize2 = colFileSize1 + 1;
                            int rowStart = 2;
                            src.Cells[rowStart, colFile1].Value2 = "File 1";
                            src.Cells[rowStart, colFile2].Value2 = "File 2";
                            src.Cells[rowStart, colFileDiff].Value2 = "Diff document";
                            src.Cells[rowStart, colNbDiff].Value2 = "Total number of diff";
                            src.Cells[rowStart, colFileSizeChange].Value2 = "Percent changes of diff in file size";
                            src.Cells[rowStart, colFileSize1].Value2 = "File size 1";
                            src.Cells[rowStart, colFileSize2].Value2 = "File size 2";
                            var tmpHeaderRange = src.Range[src.Cells[rowStart, colFile1], src.Cells[rowStart, colFileSize2]];
                            tmpHeaderRange.Font.Bold = true;
                            tmpHeaderRange.WrapText = true;
                            tmpHeaderRange.Rows.AutoFit();

                            int iFile = 0;
                            // Rows are chosen where FileType1 is sas7bdat and sorted by total
                            // revisions, highest first.
                            foreach (FileComparison comparison in ListFileComparison.Where(f => f.FileType1 == FileComparison.FileType.sas7bdat).OrderByDescending(d => d.Diff.TotalNumberOfDiff))
                            {
                                iFile++;

                                // Same progress formula, starting again from 95 for this tab.
                                int percentage = (100 * iFile / ListFileComparison.Count) * 5 / 100 + 95;
                                progress?.UpdateProgress(percentage, "Creating Excel diff report...");

                                rowStart++;
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile1], comparison.FilePath1, TextToDisplay: comparison.FileName1);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFile2], comparison.FilePath2, TextToDisplay: comparison.FileName2);
                                src.Hyperlinks.Add(src.Cells[rowStart, colFileDiff], comparison.Diff.DiffReportPath, TextToDisplay: "Open diff"); ;
                                src.Cells[rowStart, colNbDiff].Value2 = comparison.Diff.TotalNumberOfDiff;
                                if (comparison.Diff.PercentChangeFileSize != null) { src.Cells[rowStart, colFileSizeChange].Value2 = comparison.Diff.PercentChangeFileSize; };
                                if (comparison.Diff.FilePath1Size != null) { src.Cells[rowStart, colFileSize1].Value2 = comparison.Diff.FilePath1Size; };
                                if (comparison.Diff.FilePath2Size != null) { src.Cells[rowStart, colFileSize2].Value2 = comparison.Diff.FilePath2Size; };
                            }
                            rowStart += 2;

                            // Adding Excluded Files
                            if (ExcludedFiles.Count(f => f.FileType1 == FileComparison.FileType.sas7bdat) > 0)
                            {
                                // Only excluded entries whose FileType1 is sas7bdat are listed
                                // here.
                                src.Cells[rowStart, colFile1].Value2 = "Excluded Files (larger than 15 MB)";
                                var tmpExcludedRange = src.Cells[rowStart, colFile1];
                                tmpExcludedRange.Font.Bold = true;
                                tmpExcludedRange.Rows.AutoFit();
                                foreach (var file in ExcludedFiles.Where(f => f.FileType1 == FileComparison.FileType.sas7bdat))
                                {
                                    rowStart++;
                                    if (file.FileName1 != "")
                                    {
                                        src.Cells[rowStart, colFile1].Value2 = file.FileName1;
                                    }
                                    if (file.FileName2 != "")
                                    {
                                        src.Cells[rowStart, colFile2].Value2 = file.FileName2;
                                    }
                                }
                            }

                            // Set up filter
                            try
                            {
                                // The filter is set up as on the other tabs, and a failure is
                                // ignored.
                                src.Cells[2, colNbDiff].AutoFilter();
                            }
                            catch (Exception)
                            {
                                // Cannot use filter when a cell is merged !!
                            }
                            // autofit on columns
                            src.Cells[1, colFile1].EntireColumn.AutoFit();
                            src.Cells[1, colFile2].EntireColumn.AutoFit();
                            src.Cells[1, colFileDiff].EntireColumn.AutoFit();
                            src.Cells[1, colNbDiff].EntireColumn.AutoFit();
                            src.Cells[1, colFileSizeChange].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize1].EntireColumn.AutoFit();
                            src.Cells[1, colFileSize2].EntireColumn.AutoFit();
                        }

                        // Save Excel file
                        srcWorkBook.SaveAs(CompReportPath);
                    }
                    catch (Exception err)
                    {
                        // A failure while filling or saving the workbook marks the run as failed.
                        // The message only informs the user, and the method goes on to close
                        // Excel.
                        errorOccurred = true;
                        CsConf.ShowMsg($"An error has been encountered when creating the Excel diff report {CompReportPath}. Continue?\n{err.Message}");
                    }

                    // After success or a caught failure alike, the workbook is closed without
                    // saving again and Excel is quit.
                    srcWorkBook.Close(false);
                    myExcelApp.Quit();
                }

                // The progress form is closed on every path that reaches this point, whether or
                // not the Excel pass ran.
                progress?.CloseAndExist();

                // Returns true only when both passes ran without a caught error. A false result
                // can mean that a diff document could not be read or that the workbook could not
                // be built.
                return !errorOccurred;
            }
        }

    }

}
