/*
 * Drives the folder comparison end to end on temporary folders. The first test fills two folders
 * with paired .docx, .sas and .rtf files plus one unpaired file, pairs them as the window's grids
 * do, runs CompareDocuments and checks the tracked changes in each diff file and the counts in the
 * Excel report, then writes the report again with excluded files. The second test compares two
 * copies of an .xpt file and checks the sorted workbooks left in the temp folder. Both call the
 * code under test through DismissingMessageBoxes, which closes each message box and counts them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SAS.Tests;
using Xunit;
using static WordCompare.CompareDocs;

namespace WordCompare.Tests
{
    public class CompareDocsTests
    {
        [Fact]
        public void CompareDocuments_WritesADiffPerPairAndAReportWithItsCounts()
        {
            string dir1 = NewFolder(), dir2 = NewFolder(), dirOut = NewFolder();
            // The reports differ in two words, brown/red and jumps/leaps; the equal second
            // paragraph must add no revision.
            WriteDocx(Path.Combine(dir1, "report.docx"), "The quick brown fox jumps over the lazy dog.", "Second paragraph.");
            WriteDocx(Path.Combine(dir2, "report.docx"), "The quick red fox leaps over the lazy dog.", "Second paragraph.");
            // The programs differ only by b and c on the set line: one deletion and one insertion,
            // the 2 checked in the SAS tab.
            File.WriteAllText(Path.Combine(dir1, "prog.sas"), "data a;\r\n  set b;\r\nrun;\r\n");
            File.WriteAllText(Path.Combine(dir2, "prog.sas"), "data a;\r\n  set c;\r\nrun;\r\n");
            // A changed date stamp (days 24 and 25) on a program line is not counted.
            File.WriteAllText(Path.Combine(dir1, "t1.rtf"), @"{\rtf1\ansi Mean age 45\par Program t1.sas 24MAR2024\par}");
            File.WriteAllText(Path.Combine(dir2, "t1.rtf"), @"{\rtf1\ansi Mean age 47\par Program t1.sas 25MAR2024\par}");
            // only1.sas has no partner, so it drops out of the pairs and the SAS tab has no row
            // after prog.sas.
            File.WriteAllText(Path.Combine(dir1, "only1.sas"), "run;\r\n");

            // Pairs as the window builds them: the lists without the file that has no partner.
            DataGridView grid1 = Grid(dir1), grid2 = Grid(dir2);
            new Functions().removeMismatch(dir1, dir2, grid1, grid2);
            var comparison = new FilesComparison { DirPath1 = dir1, DirPath2 = dir2, DirPathOut = dirOut, UpperPage = 10 };
            // Pairing by row index works because both grids list names in sorted order and hold
            // the same files once removeMismatch has run.
            for (int i = 0; i < grid1.Rows.Count; i++)
            {
                string name1 = grid1[0, i].Value.ToString(), name2 = grid2[0, i].Value.ToString();
                comparison.ListFileComparison.Add(new FileComparison { FileName1 = name1, FilePath1 = Path.Combine(dir1, name1), FileName2 = name2, FilePath2 = Path.Combine(dir2, name2) });
            }

            Assert.Equal(0, DismissingMessageBoxes(() => Assert.True(comparison.CompareDocuments(false))));

            // Each diff is named diff_ plus the full input name plus .docx, hence
            // diff_report.docx.docx.
            Assert.Equal(new[] { "diff_prog.sas.docx", "diff_report.docx.docx", "diff_t1.rtf.docx" },
                Directory.GetFiles(dirOut, "diff_*").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "-brown", "+red", "-jumps", "+leaps" }, Revisions(Path.Combine(dirOut, "diff_report.docx.docx")));
            Assert.Equal(new[] { "-b", "+c" }, Revisions(Path.Combine(dirOut, "diff_prog.sas.docx")));
            // The diff holds all four revisions (age and stamp, each deleted and inserted), while
            // the RTF tab below counts 2.
            Assert.Equal(4, Revisions(Path.Combine(dirOut, "diff_t1.rtf.docx")).Count);
            using (var stream = File.OpenRead(Path.Combine(dirOut, "_DiffReport.xlsx")))
            {
                var report = new XSSFWorkbook(stream);
                // Row 2 is the first file row of each tab and cell 4 holds its count; a null
                // GetRow(3) shows prog.sas is the only SAS row.
                ISheet sas = report.GetSheet("SAS diff report"), rtf = report.GetSheet("RTF diff report");
                Assert.Equal("prog.sas", sas.GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal(2, sas.GetRow(2).GetCell(4).NumericCellValue);
                Assert.Null(sas.GetRow(3));
                Assert.Equal("t1.rtf", rtf.GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal(2, rtf.GetRow(2).GetCell(4).NumericCellValue);
            }

            // Written again with no progress form, each tab lists the excluded files of its own type only.
            comparison.ExcludedFiles.Add(new FileComparison { FileName1 = "big.rtf", FilePath1 = Path.Combine(dir1, "big.rtf"), FileName2 = "big.rtf", FilePath2 = Path.Combine(dir2, "big.rtf") });
            comparison.ExcludedFiles.Add(new FileComparison { FileName1 = "big.sas", FilePath1 = Path.Combine(dir1, "big.sas"), FileName2 = "big.sas", FilePath2 = Path.Combine(dir2, "big.sas") });
            // Written directly, the report must still succeed without showing a box.
            Assert.Equal(0, DismissingMessageBoxes(() => Assert.True(comparison.GenerateExcelComparisonReport(Path.Combine(dirOut, "again.xlsx")))));
            using (var stream = File.OpenRead(Path.Combine(dirOut, "again.xlsx")))
            {
                var report = new XSSFWorkbook(stream);
                // texts gathers every string cell of a tab, skipping rows never created; each
                // excluded name shows twice, once per side, and only in the tab of its extension.
                Func<string, string[]> texts = name => Enumerable.Range(0, report.GetSheet(name).LastRowNum + 1).Select(report.GetSheet(name).GetRow)
                    .Where(r => r != null).SelectMany(r => r.Cells).Where(c => c.CellType == CellType.String).Select(c => c.StringCellValue).ToArray();
                Assert.Equal(new[] { "big.sas", "big.sas" }, texts("SAS diff report").Where(t => t.StartsWith("big")));
                Assert.Equal(new[] { "big.rtf", "big.rtf" }, texts("RTF diff report").Where(t => t.StartsWith("big")));
            }
        }

        [Fact]
        public void CompareDatasetFiles_WritesBothWorkbooksSortedUnderTheirHeaderRowsBeforeHandingThemOn()
        {
            string dir1 = NewFolder(), dir2 = NewFolder();
            File.Move(XptFile.Write(), Path.Combine(dir1, "ds.xpt"));
            File.Move(XptFile.Write(), Path.Combine(dir2, "ds.xpt"));
            var comparison = new FilesComparison { DirPath1 = dir1, DirPath2 = dir2 };
            comparison.ListFileComparison.Add(new FileComparison { FileName1 = "ds.xpt", FilePath1 = Path.Combine(dir1, "ds.xpt"), FileName2 = "ds.xpt", FilePath2 = Path.Combine(dir2, "ds.xpt") });
            bool result = false;

            // Spreadsheet Compare cannot start here: its error message is the one box.
            Assert.Equal(1, DismissingMessageBoxes(() => result = comparison.CompareDatasetFiles(false)));

            // result is true though a box was shown, so the workbooks are written before the step
            // that fails.
            Assert.True(result);
            foreach (string book in new[] { "Dataset1.xlsx", "Dataset2.xlsx" })
            {
                using (var stream = File.OpenRead(Path.Combine(Path.GetTempPath(), book)))
                {
                    ISheet sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    // Column reads the first six rows of column c, turning a missing row or cell
                    // into "" so blanks compare as empty strings.
                    string[] Column(int c) => Enumerable.Range(0, 6).Select(r => sheet.GetRow(r)?.GetCell(c)?.ToString() ?? "").ToArray();
                    // Label, name and (empty) format rows, then the rows sorted by AGE, blanks last.
                    Assert.Equal(new[] { "Age in years", "AGE", "", "-1.25", "70.5", "" }, Column(0));
                    // The CODE values follow the AGE order, so whole records are sorted, not each
                    // column alone.
                    Assert.Equal(new[] { "Code", "CODE", "", "ab", "C+D-1", "x" }, Column(1));
                }
            }
        }

        static string NewFolder()
        {
            // The GUID in "N" form makes each folder new, so no test picks up files from another
            // run.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wordcompare_" + Guid.NewGuid().ToString("N"))).FullName;
        }

        static void WriteDocx(string path, params string[] paragraphs)
        {
            using (var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(paragraphs.Select(p => new Paragraph(new Run(new Text(p))))));
            }
        }

        static DataGridView Grid(string folder)
        {
            // AllowUserToAddRows false keeps the empty new-row line out of Rows.Count, so the
            // pairing loop sees file rows only.
            var grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("name", "name");
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                grid.Rows.Add(Path.GetFileName(file));
            }
            return grid;
        }

        /// <summary>The tracked changes of a .docx in document order: "-" deleted, "+" inserted text.</summary>
        static List<string> Revisions(string path)
        {
            using (var document = WordprocessingDocument.Open(path, false))
            {
                return document.MainDocumentPart.Document.Body.Descendants()
                    .Where(e => e is InsertedRun || e is DeletedRun)
                    .Select(e => (e is InsertedRun ? "+" : "-") + e.InnerText).ToList();
            }
        }

        /// <summary>Runs the action on its own thread and closes each message box it opens, as a
        /// click on its button would; returns how many there were.</summary>
        static int DismissingMessageBoxes(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            // Message boxes need a single-threaded apartment, and running the action off the test
            // thread leaves this thread free to find and close them.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            var boxes = new HashSet<Form>();
            while (!thread.Join(200))
            {
                // OpenForms is copied before any form closes, since closing changes it; boxes.Add
                // is false for a box already seen, so one still closing at the next 200 ms poll is
                // neither closed nor counted twice.
                foreach (Form box in new List<Form>(Application.OpenForms.Cast<Form>()).Where(f => f.GetType().Name == "MessageBoxForm" && boxes.Add(f)))
                {
                    // BeginInvoke posts Close to the worker thread that owns the box, where the
                    // box's modal loop runs it.
                    box.BeginInvoke((Action)box.Close);
                }
            }
            // An exception on the worker thread would otherwise be lost; it is rethrown here as
            // the inner exception so the test fails with it.
            if (error != null)
            {
                throw new Exception("The compare failed.", error);
            }
            return boxes.Count;
        }
    }
}
