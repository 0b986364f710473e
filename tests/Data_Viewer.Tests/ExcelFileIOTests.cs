using System.IO;
using System.Linq;
using Data_Viewer.IO;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Data_Viewer.Tests
{
    public class ExcelFileIOTests
    {
        static string Save(IWorkbook workbook, string extension)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            using (FileStream f = File.Create(path))
            {
                workbook.Write(f);
            }
            return path;
        }

        static DataFile Read(string path, bool loadPartial)
        {
            using (FileStream f = File.OpenRead(path))
            {
                return new ExcelFileIO().ReadDataFile(f, loadPartial);
            }
        }

        // One dataset a sheet, columns A, B, C typed from the widest row; each cell stays in its
        // column, and a cell left out, blank or past a short row's end is the missing value.
        [Fact]
        public void WorkbookGivesOneDatasetASheet()
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet first = workbook.CreateSheet("First");
            IRow row = first.CreateRow(0);
            row.CreateCell(0).SetCellValue(1.5);
            row.CreateCell(1).SetCellValue("a");
            row.CreateCell(2).SetCellValue(10);
            row = first.CreateRow(1);
            row.CreateCell(0).SetCellValue(2);
            row.CreateCell(2).SetCellValue(20);
            row = first.CreateRow(2);
            row.CreateCell(0);
            row.CreateCell(1).SetCellValue("c");
            workbook.CreateSheet("Second").CreateRow(0).CreateCell(0).SetCellValue("only");

            DataFile file = Read(Save(workbook, ".xlsx"), false);

            Assert.Equal(new[] { "First", "Second" }, file.Datasets.Select(d => d.Name));
            Dataset sheet = file.Datasets[0];
            Assert.IsType<ExcelDataset>(sheet);
            Assert.Equal(new[] { "A", "B", "C" }, sheet.Variables.Select(v => v.Name));
            Assert.Equal(new[] { VariableType.Number, VariableType.String, VariableType.Number }, sheet.Variables.Select(v => v.Type).ToArray());
            Assert.Equal(new object[] { 1.5, 2.0, double.NegativeInfinity }, sheet.Variables[0].Values.Select(c => c.Content));
            Assert.Equal(new object[] { "a", double.NegativeInfinity, "c" }, sheet.Variables[1].Values.Select(c => c.Content));
            Assert.Equal(new object[] { 10.0, 20.0, double.NegativeInfinity }, sheet.Variables[2].Values.Select(c => c.Content));
            Assert.Equal("only", file.Datasets[1].Variables[0].Values.Single().Content);
        }

        // A blank row between data rows is closed up, and the rows after it are still read.
        [Fact]
        public void RowsAfterABlankRowAreRead()
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Gap");
            sheet.CreateRow(0).CreateCell(0).SetCellValue(1);
            sheet.CreateRow(2).CreateCell(0).SetCellValue(3);

            Assert.Equal(new object[] { 1.0, 3.0 }, Read(Save(workbook, ".xlsx"), false).Datasets[0].Variables[0].Values.Select(c => c.Content));
        }

        // CoreVM reads later chunks only for the SAS, XPT, RData and CSV readers, so a partial
        // read of a workbook must hold every row, each once.
        [Fact]
        public void PartialReadOfABigWorkbookHoldsEveryRowOnce()
        {
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Big");
            for (int i = 0; i < 10005; i++)
            {
                sheet.CreateRow(i).CreateCell(0).SetCellValue(i);
            }

            DataFile file = Read(Save(workbook, ".xls"), true);

            Assert.Equal(Enumerable.Range(0, 10005).Select(i => (object)(double)i), file.Datasets[0].Variables[0].Values.Select(c => c.Content));
        }
    }
}
