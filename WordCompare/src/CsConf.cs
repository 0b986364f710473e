/*
 * Static helpers for WinForms message boxes, for choosing an unused temporary path, and for
 * running an action on the thread that owns a control.
 */
using System.IO;
using System.Windows.Forms;

namespace WordCompare
{
    public class CsConf
    {
        public static void ShowMsg(string message)
        {
            MessageBox.Show(message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static void ShowWarning(string message)
        {
            MessageBox.Show(message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        public static void ShowMsg(string message, MessageBoxIcon icon)
        {
            MessageBox.Show(message, "Message", MessageBoxButtons.OK, icon);
        }

        public static DialogResult ShowMsgYesNo(string message)
        {
            return MessageBox.Show(message, "Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <returns>
        /// Full name of temp fil without extension.
        /// </returns>
        public static string GetTempFileName()
        {
            // Probes TempFile1, TempFile2 and so on in the temp folder and returns the first name
            // that does not exist; it only checks and does not create the file.
            string tempFile = Path.Combine(Path.GetTempPath(), "TempFile");
            int counter = 1;
            while (File.Exists(tempFile + counter.ToString()))
            {
                counter += 1;
            }
            return tempFile + counter.ToString();
        }
        public static string GetTempDocFileName()
        {
            string tempFile = Path.Combine(Path.GetTempPath(), "TempFile");
            int counter = 1;
            // The existence check includes the .docx extension, so an extensionless TempFile1 does
            // not block TempFile1.docx.
            while (File.Exists(tempFile + counter.ToString() + ".docx"))
            {
                counter += 1;
            }
            return tempFile + counter.ToString() + ".docx";
        }

        
        /// <summary>
        /// Used for invoking any method that controls progess bar messages.
        /// </summary>
        public static void SafeInvoke(Control control, System.Action action)
        {
            // From another thread, Invoke runs the action on the control's UI thread and waits for
            // it. The return stops the action from running a second time on the calling thread.
            if (control.InvokeRequired)
            {
                control.Invoke(new MethodInvoker(delegate
                {
                    action();
                }));
                return;
            }
            action();
        }

    }
}
