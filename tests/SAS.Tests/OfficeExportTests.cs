/*
 * Tests that SAS transport files export to Excel and that white pages in Word output are counted.
 * The first test copies the sample transport file under three names into a per-instance temporary
 * folder. It converts the two listed datasets, saves the workbook and reopens it with NPOI to
 * check sheets, values and styles. The second test builds a small docx and checks the reported
 * white-page count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SAS.Tests
{
    public class OfficeExportTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own new folder.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "office_" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ListedDatasetsOfAFolderBecomeSheetsThatReopenWithTheirValues()
        {
            foreach (string name in new[] { "ae.xpt", "dm.xpt", "lb.xpt" })
            {
                // Each name gets its own freshly written file, because Move takes the temporary
                // file away.
                File.Move(XptFile.Write(), Path.Combine(folder, name));
            }
            string xlsx = Path.Combine(folder, "library.xlsx");

            // The list gives dm before ae and omits lb, yet the test expects exactly the sheets ae
            // and dm, in that order.
            var workbook = CsExcel.ConvertSasLibraryToExcelReturnWorkbook(folder, new List<string> { "dm.xpt", "ae.xpt" });
            workbook.SaveAs(xlsx);

            using (var stream = File.OpenRead(xlsx))
            {
                var book = new XSSFWorkbook(stream);
                Assert.Equal(new[] { "ae", "dm" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));
                ISheet sheet = book.GetSheet("dm");
                // Label, name and format rows, then the data. ADODB reads no formats here, so the
                // format cells stay empty.
                var expected = new[]
                {
                    new object[] { "Age in years", "Code" },
                    new object[] { "AGE", "CODE" },
                    new object[] { null, null },
                    new object[] { 70.5, "C+D-1" },
                    new object[] { -1.25, "ab" },
                    new object[] { null, "x" },
                };
                // Reads rows 0 to 5 and columns 0 and 1; the missing AGE value must come back as a
                // blank cell, which Value turns into null.
                Assert.Equal(expected, Enumerable.Range(0, 6).Select(r => Enumerable.Range(0, 2).Select(c => Value(sheet.GetRow(r)?.GetCell(c))).ToArray()));
                Assert.True(book.GetFontAt(sheet.GetRow(0).GetCell(0).CellStyle.FontIndex).IsBold);
                // The character column's format-row cell must carry the text format "@".
                Assert.Equal("@", sheet.GetRow(2).GetCell(1).CellStyle.GetDataFormatString());
            }
        }

        /// <summary>
        /// Maps a cell to null, a double or a string, so rows compare directly with the expected
        /// object arrays.
        /// </summary>
        static object Value(ICell cell)
        {
            if (cell == null || cell.CellType == CellType.Blank)
                return null;
            return cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.StringCellValue;
        }

        [Fact]
        public void AWordPageHoldingOnlyABreakIsAWhitePage()
        {
            string docx = Path.Combine(folder, "output.docx");
            Paragraph Text(string text) => new Paragraph(new Run(new Text(text)));
            Paragraph PageBreak() => new Paragraph(new Run(new Break { Type = BreakValues.Page }));
            using (var document = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                // The pages are "Title", then one holding only an empty paragraph, then "Table 1"
                // and "End".
                document.AddMainDocumentPart().Document = new Document(new Body(Text("Title"), PageBreak(), new Paragraph(), PageBreak(), Text("Table 1"), Text("End")));
            }

            // The return value is a failure flag, so the test expects it false, with message shown
            // if it is true.
            bool failed = CsWord.OutputContainsWhitePages(docx, out int whitePages, out string message);

            Assert.False(failed, message);
            Assert.Equal(1, whitePages);
        }
    }
}
