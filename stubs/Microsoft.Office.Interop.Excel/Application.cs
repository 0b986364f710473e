// Stands in for Microsoft.Office.Interop.Excel, the COM interop of Excel, which needs an installed
// Excel. This replacement does the work itself: workbooks are real .xlsx workbooks in memory (NPOI),
// saved and opened as files. What only an Excel window shows (visibility, screen updating, frozen
// panes, charts, pivot tables, macros) is kept as state. Every object result is typed dynamic, as the
// embedded interop types type it; "not given" is null, Type.Missing or Missing.Value.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>An Excel instance without a window.</summary>
    public class Application
    {
        internal int BookCount;
        /// <summary>The range of a pending Cut, until an Insert uses it.</summary>
        internal Range CutRange;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public Window ActiveWindow { get; } = new Window();

        /// <summary>There is no VBA engine here: the macro is not run.</summary>
        public dynamic Run(object Macro, object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null,
            object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null,
            object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null,
            object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null,
            object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null,
            object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            return null;
        }

        /// <summary>Drops every workbook unsaved, without asking.</summary>
        public void Quit()
        {
            Workbooks.Items.Clear();
        }

        internal static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }
    }

    /// <summary>The open workbooks of an Application.</summary>
    public class Workbooks
    {
        private readonly Application application;
        internal readonly List<Workbook> Items = new List<Workbook>();

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        public int Count => Items.Count;

        /// <summary>A new workbook named Book1, Book2, … with one sheet, Sheet1.</summary>
        public Workbook Add(object Template = null)
        {
            XSSFWorkbook book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
            Workbook workbook = new Workbook(application, book, "Book" + ++application.BookCount);
            Items.Add(workbook);
            return workbook;
        }

        /// <summary>Loads an .xlsx file; the workbook is named after the file.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            XSSFWorkbook book;
            using (FileStream stream = File.OpenRead(Filename))
            {
                book = new XSSFWorkbook(stream);
            }
            Workbook workbook = new Workbook(application, book, Path.GetFileName(Filename));
            Items.Add(workbook);
            return workbook;
        }
    }

    /// <summary>The active window: its split and frozen panes are state only.</summary>
    public class Window
    {
        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
    }
}
