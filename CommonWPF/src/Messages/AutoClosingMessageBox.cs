using System;
using System.Windows.Threading;

namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// A message without buttons that closes itself after a time.
    /// </summary>
    public static class AutoClosingMessageBox
    {
        /// <summary>
        /// Shows the text modally, titled caption, and returns once it has closed, after timeoutMs
        /// milliseconds or earlier when the user closes it.
        /// </summary>
        public static void Show(string text, string caption, int timeoutMs)
        {
            MessageDialogWindow window = new MessageDialogWindow(caption, null, text, null, null, -1, new string[0], null);
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(timeoutMs) };

            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Closed += (sender, e) => timer.Stop();
            window.Loaded += (sender, e) => timer.Start();
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            window.ShowDialog();
        }
    }
}
