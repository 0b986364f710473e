/*
 * Compares pairs of files with Microsoft Word and can summarize the results in an Excel workbook.
 * CompareDocuments walks ListFileComparison and first either sets aside pairs over 15 MB or puts
 * earlier set-aside pairs back. It converts any .sas7bdat input into a temporary Word document
 * through SASDatasetToWordDoc and opens both sides in a hidden Word instance. It can cut each side
 * down to its leading pages, then saves Word's character-level comparison as a diff .docx in
 * DirPathOut. One progress form stays open across the run and is closed on every failing exit,
 * while the static methods open the comparison forms and convert byte counts for the size check.
 */
using ProgressForm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.Reflection;
using System.Windows.Forms;
using System.Security;
using System.Security.Policy;

namespace WordCompare
{
    public static partial class CompareDocs
    {
        public partial class FilesComparison
        {
            public string DirPath1 { get; set; }
            public string DirPath2 { get; set; }
            public string DirPathOut { get; set; }
            public string CompReportPath { get; set; }
            /// <summary>
            /// Null until CompareDocuments first runs; that method sets it to false on entry, so
            /// any early return leaves it false, and it becomes true or takes the Excel report's
            /// result only when the loop finishes without a caught error.
            /// </summary>
            public bool? ComparisonEndedWithoutErrors = null;

            /// <summary>
            /// Last page kept when FewPages is on: the cut runs up to the page after this one, so a
            /// value of 5 keeps pages 1 to 5.
            /// </summary>
            public int UpperPage { get; set; }

            /// <summary>
            /// Method for comparison documents stored in the the defined folder
            /// </summary>
            /// <returns>
            /// <para>True if comparison has been correctly executed</para>
            /// </returns>
            public bool CompareDocuments(bool showprogressform=true)
            {

                // Reset before any work so a caller reading the flag mid-run or after an early
                // return never sees the result of a previous run.
                ComparisonEndedWithoutErrors = false;

                //Show a progress dialog
                FormProgress frmprogress = new FormProgress();
                frmprogress.Show(FormProgress.ProgressBarType.ProgressBarWithProgressTextMarquee, "Starting file comparison...");

                Boolean errorwascatch = false;

                //Exludes large files
                if (ExcludeLargeFiles == true)
                {
                    // The list shrinks while it is walked, so the index is moved back after each
                    // removal; otherwise the entry that slides into slot i would be skipped.
                    for (int i = 0; i < ListFileComparison.Count; i++)
                    {

                        FileInfo f1 = new FileInfo(ListFileComparison[i].FilePath1);
                        ListFileComparison[i].FileSize1 = f1.Length;
                        FileInfo f2 = new FileInfo(ListFileComparison[i].FilePath2);
                        ListFileComparison[i].FileSize2 = f2.Length;

                        // The 15 MB limit is 15,728,640 bytes; a file of 20,000,000 bytes gives
                        // about 19.07 and takes the pair out of the run, and a pair is dropped if
                        // either side is over.
                        if (CompareDocs.BytesToMegabytes(ListFileComparison[i].FileSize1) > 15 || CompareDocs.BytesToMegabytes(ListFileComparison[i].FileSize2) > 15)
                        {
                            // Only names and paths are carried into the excluded list; the sizes
                            // just read stay on the removed entry.
                            CompareDocs.FileComparison f = new FileComparison();
                            f.FileName1 = ListFileComparison[i].FileName1;
                            f.FilePath1 = ListFileComparison[i].FilePath1;
                            f.FileName2 = ListFileComparison[i].FileName2;
                            f.FilePath2 = ListFileComparison[i].FilePath2;
                            ExcludedFiles.Add(f);
                            ListFileComparison.RemoveAt(i);
                            i -= 1;
                        }
                    }
                }
                else
                {
                    // With the size check off, every pair set aside earlier is appended back to
                    // ListFileComparison so it gets compared in this run.
                    for (int i = 0; i < ExcludedFiles.Count; i++)
                    {
                        CompareDocs.FileComparison f = new FileComparison();
                        f.FileName1=ExcludedFiles[i].FileName1;
                        f.FilePath1 = ExcludedFiles[i].FilePath1;
                        f.FileName2 = ExcludedFiles[i].FileName2;
                        f.FilePath2 = ExcludedFiles[i].FilePath2;
                        ListFileComparison.Add(f);
                    }
                }

                //Loop trough comparison to make
                Int32 filesCompared = 0;

                Object missing = Type.Missing;

                //
                //
                // Begin documents comparison
                //
                //
                foreach (FileComparison filecomparison in ListFileComparison)
                {
                    // Declared outside the try so the catch block can still quit a Word instance
                    // that was started before the failure.
                    Word.Application wordapp = null;
                    try
                    {
                        filesCompared++;

                        // Collects the temporary documents made from datasets so they can be
                        // deleted once the comparison is done; ordinary inputs are never added.
                        List<String> tempCsDocs = new List<String>();

                        Document wordDoc1= null;

                        //
                        // Is document a .sas7bdat?
                        //


                        //Open first file
                        System.IO.FileInfo f = new System.IO.FileInfo(filecomparison.FilePath1);

                        //if .sas7bdat
                        if (f.Extension.Equals(".sas7bdat", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //Create temp .cs-doc-files
                            filecomparison.FileDocPath1 = CsConf.GetTempDocFileName();

                            // On a failed conversion the whole run stops at once rather than
                            // moving to the next pair; Word has not been started yet for this
                            // pair, so only the progress form needs closing.
                            if (CompareDocs.SASDatasetToWordDoc(filecomparison.FilePath1, filecomparison.FileDocPath1, out string message) == false)
                            {
                                CsConf.ShowMsg("An error occurred while converting dataset '" + filecomparison.FilePath1 + "' to Word:\n" + message);
                                frmprogress.CloseAndExist();
                                return false;
                            }

                            tempCsDocs.Add(filecomparison.FileDocPath1);
                        }
                        else
                        {
                            // Non-dataset files are handed to Word as they are, so FileDocPath1
                            // always holds the path Word will open.
                            filecomparison.FileDocPath1 = filecomparison.FilePath1;
                        }

                        //Second file
                        System.IO.FileInfo f2 = new System.IO.FileInfo(filecomparison.FilePath2);

                        //if .sas7bdat
                        if (f2.Extension.Equals(".sas7bdat", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //Create temp .cs-doc-files
                            filecomparison.FileDocPath2 = CsConf.GetTempDocFileName();

                            if (CompareDocs.SASDatasetToWordDoc(filecomparison.FilePath2, filecomparison.FileDocPath2, out string message) == false)
                            {
                                CsConf.ShowMsg("An error occurred while converting dataset '" + filecomparison.FilePath2 + "' to Word:\n" + message);
                                frmprogress.CloseAndExist();
                                return false;
                            }

                            tempCsDocs.Add(filecomparison.FileDocPath2);
                        }
                        else
                        {
                            filecomparison.FileDocPath2 = filecomparison.FilePath2;
                        }


                        //
                        // Compare converted .cs-file.docx
                        //

                        //Create word application
                        wordapp = new Word.Application();

                        // Word runs hidden for the whole comparison and is quit at the end of each
                        // pair, so every pair gets its own Word process.
                        wordapp.Visible = false;
                        
                        //Compare start and end page
                        Object gotoWhat = Word.WdGoToItem.wdGoToPage;
                        Object gotoWhich = Word.WdGoToDirection.wdGoToFirst;
                        Object idxPage = 1;
                        // The page after the last one kept; a document is only cut when it has at
                        // least this many pages, so with UpperPage 5 a 5-page document is compared
                        // whole and a 6-page one is cut.
                        Int32 idxPageEnd = UpperPage+1;

                        object oMissing = Missing.Value;

                        //
                        // File 1
                        //
                        wordDoc1 = wordapp.Documents.Open(filecomparison.FileDocPath1, false, true, false, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);

                        // Window visibility and a zero size are set on the application as well,
                        // which keeps Word from showing while documents open.
                        wordDoc1.Windows.Application.Visible = false;
                        
                        wordDoc1.Windows.Application.Width = 0;
                        wordDoc1.Windows.Application.Height = 0;

                        if (FewPages == true)
                        {
                            if (idxPageEnd <= wordDoc1.ComputeStatistics(WdStatistic.wdStatisticPages))
                            {
                                // Both jumps move the shared application Selection; the range is
                                // then stretched from the start of the first jump to one character
                                // before the end of the second, so the page that starts at
                                // idxPageEnd is left out.
                                var pageStart = wordapp.Selection.GoTo(gotoWhat, gotoWhich, idxPage, oMissing);
                                var pageEnd = wordapp.Selection.GoTo(gotoWhat, gotoWhich, idxPageEnd, oMissing);

                                pageEnd.SetRange(pageStart.Start, (pageEnd.End - 1));
                                pageEnd.Select();

                                wordapp.Selection.Copy();
                                // The selected pages are pasted into a new blank document set to
                                // landscape, and that new document, not the opened file, becomes
                                // the first side of the comparison; the opened file stays open,
                                // read-only.
                                wordapp.Documents.Add(missing, missing, missing, missing);

                                wordapp.Selection.PasteAndFormat(WdRecoveryType.wdFormatOriginalFormatting);
                                wordapp.Selection.Sections.PageSetup.Orientation = WdOrientation.wdOrientLandscape;

                                wordDoc1 = wordapp.ActiveDocument;
                            }
                        }

                        //
                        // File 2
                        //
                        var wordDoc2 = wordapp.Documents.Open(filecomparison.FileDocPath2, false, true, false, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);

                        wordDoc2.Windows.Application.Visible = false;

                        wordDoc2.Windows.Application.Width = 0;
                        wordDoc2.Windows.Application.Height = 0;
                        
                        if (FewPages == true)
                        {
                            // Same trimming as for the first file, applied to the second; the two
                            // sides are cut independently, so a short file is compared whole
                            // against a cut one.
                            if (idxPageEnd <= wordDoc2.ComputeStatistics(WdStatistic.wdStatisticPages))
                            {
                                var pageStart = wordapp.Selection.GoTo(gotoWhat, gotoWhich, idxPage, oMissing);
                                var pageEnd = wordapp.Selection.GoTo(gotoWhat, gotoWhich, idxPageEnd, oMissing);

                                pageEnd.SetRange(pageStart.Start, (pageEnd.End - 1));
                                pageEnd.Select();

                                wordapp.Selection.Copy();
                                wordapp.Documents.Add(missing, missing, missing, missing);

                                wordapp.Selection.PasteAndFormat(WdRecoveryType.wdFormatOriginalFormatting);
                                wordapp.Selection.Sections.PageSetup.Orientation = WdOrientation.wdOrientLandscape;

                                wordDoc2 = wordapp.ActiveDocument;
                            }
                        }

                        if (CreateExcelDiffReport == true)
                        {
                            //Number of pages
                            filecomparison.Diff.File1NumPages = wordDoc1.ComputeStatistics(WdStatistic.wdStatisticPages);
                            // Page counts are read after any trimming, so with FewPages on the
                            // report shows the trimmed length.
                            filecomparison.Diff.File2NumPages = wordDoc2.ComputeStatistics(WdStatistic.wdStatisticPages);
                        }

                        //Compare Word documents
                        string outDiffFilePath = Path.Combine(DirPathOut, "diff_" + filecomparison.FileName1);
                        //different document names
                        if (filecomparison.FileName1 != filecomparison.FileName2)
                        {
                            // When the two names differ both are kept in the output name, for
                            // example t1 and t2 give diff_t1_t2.docx in DirPathOut; equal names
                            // give diff_t1.docx.
                            outDiffFilePath = outDiffFilePath + "_" + filecomparison.FileName2;
                        }
                            
                        outDiffFilePath = outDiffFilePath + ".docx";

                        // Stored on the pair so the Excel report can point to the diff file.
                        filecomparison.Diff.DiffReportPath = outDiffFilePath;

                        //If excel diff report is created set 35% of total progress, if not 100$ of total progress
                        Int32 reportShare = 35;

                        if(CreateExcelDiffReport==false)
                        {
                            // Without an Excel report the Word comparisons fill the whole bar;
                            // with one they fill only the first 35 percent and the report builder
                            // takes the rest.
                            reportShare = 100;
                        }

                        // Integer math truncates at each step: with 3 of 4 pairs done and a
                        // report, 100*3/4 is 75, times 35 is 2625, divided by 100 gives 26;
                        // without a report the bar shows 75.
                        Int32 progressPercent = ((100*filesCompared/ListFileComparison.Count) * reportShare )/ 100;
                        
                        frmprogress.UpdateProgress(progressPercent, string.Format("Creating diff report for file {0} ({1} on {2})...", filecomparison.FileName1, filesCompared, ListFileComparison.Count));

                        // Word builds a new revision-marked document with character-level
                        // granularity, every comparison option turned on and comparison warnings
                        // ignored; the two inputs are left unchanged.
                        Document newDoc = wordapp.CompareDocuments(wordDoc1, wordDoc2,WdCompareDestination.wdCompareDestinationNew, WdGranularity.wdGranularityCharLevel, true, true, true, true, true, true, true, true, true, true, "MidaLia", true);

                        newDoc.Sections.PageSetup.Orientation = WdOrientation.wdOrientLandscape;

                        // Temporary dataset documents are removed as soon as the comparison
                        // exists; a failed delete is ignored so one locked file does not stop the
                        // run.
                        foreach (string fl in tempCsDocs)
                        {
                            try
                            {
                                File.Delete(fl);
                            }
                            catch (Exception){ //Do not stop
                            }
                        }

                        object fileName = outDiffFilePath;

                        object fileFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument;


                        //Save as DOCX
                        if (File.Exists(outDiffFilePath) == true)
                        {
                            try
                            {
                                File.Delete(outDiffFilePath);

                                //Save the new document
                                    newDoc.SaveAs(ref fileName, ref fileFormat,
                                        ref missing, ref missing, ref missing, ref missing, ref missing,
                                        ref missing, ref missing, ref missing, ref missing, ref missing,
                                        ref missing, ref missing, ref missing, ref missing);
                            }
                            catch(Exception ex)
                            {
                                DialogResult dr=CsConf.ShowMsgYesNo("The output file '" + outDiffFilePath + "' cannot be delete. Do you want to continue?");
                                if(dr==System.Windows.Forms.DialogResult.No)
                                {
                                    // Stopping here closes the comparison document without saving
                                    // and quits Word before returning, so no hidden Word process
                                    // is left for this pair.
                                    newDoc.Close(false, missing, missing);
                                    wordapp.Quit(false, missing, missing);
                                    frmprogress.CloseAndExist();
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                //Save the new document
                                newDoc.SaveAs(ref fileName, ref fileFormat,
                                    ref missing, ref missing, ref missing, ref missing, ref missing,
                                    ref missing, ref missing, ref missing, ref missing, ref missing,
                                    ref missing, ref missing, ref missing, ref missing);
                            }
                            catch(Exception ex)
                            {
                                DialogResult dr=CsConf.ShowMsgYesNo("The output file '" + outDiffFilePath + "' cannot be created. Do you want to continue?");
                                if(dr==System.Windows.Forms.DialogResult.No)
                                {
                                    newDoc.Close(false, missing, missing);
                                    wordapp.Quit(false, missing, missing);
                                    frmprogress.CloseAndExist();
                                    return false;
                                }
                            }
                        }

                        //Close the comparison document
                        try
                        {
                            // The close is retried once with the optional arguments passed by
                            // reference if the first call throws.
                            newDoc.Close(false, missing, missing);
                        }
                        catch(Exception ex2)
                        {
                            newDoc.Close(false, ref missing, ref missing); 
                        }
                        
                        //Quit Word
                        wordapp.Quit(false, missing, missing);

                    }
                    catch (Exception ex)
                    {
                        // Marks the run as failed even when the user chooses to go on, so the
                        // later check returns false and no Excel report is made.
                        errorwascatch=true;
                        if (wordapp != null)
                        {
                            try
                            {
                                // Quitting is best effort; a Word that has already gone away must
                                // not hide the original error shown to the user.
                                wordapp.Quit(false, missing, missing);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        DialogResult dr= CsConf.ShowMsgYesNo("An error has been encountered trying to compare files " + filecomparison.FileName1 + " and " + filecomparison.FileName2 + ". Continue?\n" + ex.Message);

                        // Yes skips to the next pair; No leaves the loop at once and leaves the
                        // remaining pairs uncompared.
                        if (dr == System.Windows.Forms.DialogResult.Yes)
                        {
                                continue;
                        }
                        else
                        {
                                break;
                        }
                    }
                }

                if(errorwascatch==true)
                {
                    frmprogress.CloseAndExist();
                    return false;
                }


                //
                //
                //Create comparison report in excel file
                //
                //
                if (CreateExcelDiffReport == true)
                {
                    // The progress form is passed on so the report builder can keep updating it;
                    // its result becomes both the stored flag and the return value.
                    ComparisonEndedWithoutErrors = GenerateExcelComparisonReport(Path.Combine(DirPathOut, "_DiffReport.xlsx"), frmprogress);

                    return ComparisonEndedWithoutErrors.Value;
                }
                else
                {
                    ComparisonEndedWithoutErrors = true;
                    return true;
                }
            }

            //
            //
            // Open comparison report
            //
            //
            /// <summary>
            /// Open Excel file with comparison report
            /// </summary>
            public void OpenComparisonReport()
            {
                // Does nothing when the report file is missing, for example when no Excel report
                // was asked for or the run stopped early.
                if (File.Exists(CompReportPath))
                {
                    // Excel is started visible and left running with the workbook open for the
                    // user; nothing here closes it.
                    Excel.Application excelApp = new Excel.Application();
                    excelApp.Visible = true;

                    excelApp.Workbooks.Open(CompReportPath, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
            }

            /// <summary>
            /// Get Excel translated column name
            /// </summary>
            private string GetExcelColumnName(int columnNumber)
            {
                // Converts a zero-based column index into Excel letters in base 26 with no zero
                // digit: 0 gives A, 25 gives Z, 26 gives AA and 51 gives AZ.
                int dividend = columnNumber + 1;
                string columnName = String.Empty;
                while (dividend > 0)
                {
                    int modulo = (dividend - 1) % 26;
                    columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                    // Taking out the remainder before dividing keeps the next digit exact; for
                    // index 51, 52 has remainder 25 (Z) and (52-25)/26 is 1, which gives A.
                    dividend = (dividend - modulo) / 26;
                }
                return columnName;
            }
        }

        /// <summary>
        /// Opens the folder comparison form modelessly with no start folder and returns right away.
        /// </summary>
        public static void ShowCompareForm(string helpfilepath="")
        {
            FrmCompareFolders frmCompFolders = new FrmCompareFolders("", helpfilepath);
            frmCompFolders.Show();
        }

        /// <summary>
        /// Same as the overload above but starts the form in the given folder.
        /// </summary>
        public static void ShowCompareForm(string defaultfolder, string helpfilepath="")
        {
            FrmCompareFolders frmCompFolders = new FrmCompareFolders(defaultfolder,helpfilepath);
            frmCompFolders.Show();
        }

        public static void ShowCompareDatasetForm()
        {
            // Opens the dataset comparison form modelessly, with no start folder.
            FrmCompareDatasets frmCompFolders = new FrmCompareDatasets();
            frmCompFolders.Show();
        }

        public static void ShowCompareDatasetForm(string defaultfolder)
        {
            FrmCompareDatasets frmCompFolders = new FrmCompareDatasets(defaultfolder);
            frmCompFolders.Show();
        }


        [STAThread]
        public static void ShowCompareFormPub()
        {
            // Unlike ShowCompareForm, this runs its own message loop on the calling thread and
            // blocks until the form is closed.
            System.Windows.Forms.Application.Run(new FrmCompareFolders(""));
        }

        [STAThread]
        public static void ShowCompareFormPub(string defaultfolder)
        {
            System.Windows.Forms.Application.Run(new FrmCompareFolders(defaultfolder));
        }

        /// <summary>
        /// Convert SAS dataset to Word document
        /// </summary>
        public static bool SASDatasetToWordDoc( string datasetpath, string docpath, out string message)
        {
            // The dataset reader runs in a separate application domain that shares this domain's
            // base directory, so it loads its assemblies from the same folder.
            AppDomainSetup domaininfo = new AppDomainSetup();
            domaininfo.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            Evidence adevidence = new Evidence();
            adevidence.AddHost(new System.Security.Policy.Zone(SecurityZone.MyComputer));

            AppDomain domain = AppDomain.CreateDomain("SAS", adevidence, domaininfo);
            // The converter is created inside the new domain, and the call below goes through the
            // object CreateInstanceAndUnwrap returns.
            SAS.CsWordOpenXML SASProxy = (SAS.CsWordOpenXML)domain.CreateInstanceAndUnwrap(typeof(SAS.CsWordOpenXML).Assembly.FullName, typeof(SAS.CsWordOpenXML).FullName);

            // The result and message come straight from the converter; CompareDocuments stops the
            // run when this returns false and shows the message.
            return SASProxy.SASDatasetToWordDoc(datasetpath, docpath, out message);
        }

        private static double BytesToMegabytes(long bytes)
        {
            // Float division keeps the fraction, so a 15.5 MB file compares as 15.5 against the
            // limit and is not truncated to 15.
            return ((bytes / 1024f) / 1024f);
        }

    }
}
