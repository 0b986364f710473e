using System;
using System.Windows.Forms;

namespace WordCompare
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form starts with an empty string, so it opens without any preset argument.
            Application.Run(new FrmCompareFolders(""));
        }
    }
}
