/*
 * Runs a batch script from the Inquire folder under the application base directory through a
 * hidden cmd.exe, passing it the temp-folder paths of Dataset1.xlsx and Dataset2.xlsx. The launch
 * doesn't wait; the exit handler, attached before start, deletes both temp files once the process
 * ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ProgressForm;
using System.Windows.Forms;

namespace WordCompare
{
    public static partial class CompareDocs
    {
        public partial class FilesComparison
        {
            public void OpenDatasetComparisonReport(FormProgress progress = null)
            {
                string backDir = null;
                // backDir opens with an unmatched quote and ends with a backslash, so only a file
                // name should follow it.
                backDir = "\"" + AppDomain.CurrentDomain.BaseDirectory + "Inquire\\";

                Process mProcess = new Process();
                ProcessStartInfo sInfo = new ProcessStartInfo();
                // Exited fires only because EnableRaisingEvents is set below; without it the temp
                // files would stay behind.
                mProcess.Exited += ProcessExited;

                try
                {
                    sInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    sInfo.FileName = "cmd.exe";
                    mProcess.EnableRaisingEvents = true;
                    // The opening quote in backDir pairs with the quote after excomp.bat, so the
                    // script path may contain spaces. The temp paths are quoted too, and the whole
                    // command is wrapped in outer quotes that cmd strips.
                    sInfo.Arguments = "/C \"" + backDir + "excomp.bat\" \"" + Path.GetTempPath() +
                        "Dataset1.xlsx\" \"" + Path.GetTempPath() + "Dataset2.xlsx\"\"";
                    mProcess.StartInfo = sInfo;
                    progress?.CloseAndExist();
                    // Start returns at once, so this method ends while the script is still
                    // running.
                    mProcess.Start();
                }
                catch (Exception ex)
                {
                    progress?.CloseAndExist();
                    CsConf.ShowMsg("An error has been encountered trying to launch dataset comparison.\n" + ex.Message);
                }
            }

            /// <summary>
            /// Each file is deleted in its own try, so an IOException on Dataset1.xlsx still lets
            /// Dataset2.xlsx be removed; other exception types are not caught.
            /// </summary>
            private void ProcessExited(object sender, EventArgs e)
            {
                try
                {
                    if (File.Exists(Path.GetTempPath() + "Dataset1.xlsx"))
                    {
                        File.Delete(Path.GetTempPath() + "Dataset1.xlsx");
                    }
                }
                catch (IOException)
                {
                }
                try
                {
                    if (File.Exists(Path.GetTempPath() + "Dataset2.xlsx"))
                    {
                        File.Delete(Path.GetTempPath() + "Dataset2.xlsx");
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
