using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ProgressForm
{
    /// <summary>
    /// A progress window for long tasks. Show runs it on its own background STA thread with its
    /// own message loop, so it stays responsive while the caller (often a BackgroundWorker) works,
    /// and never keeps the process alive. UpdateProgress and CloseAndExist do nothing when the
    /// window was never shown or is already closed.
    /// </summary>
    public class FormProgress : Form
    {
        public enum ProgressBarType { Marquee, ProgressBarWithProgressTextMarquee }

        private readonly Label lblText;
        private readonly ProgressBar progressBar;
        private Thread windowThread;

        public FormProgress()
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 86);

            lblText = new Label { Location = new Point(12, 12), Size = new Size(396, 30), AutoEllipsis = true };
            progressBar = new ProgressBar { Location = new Point(12, 50), Size = new Size(396, 23), Minimum = 0, Maximum = 100 };
            Controls.Add(lblText);
            Controls.Add(progressBar);
        }

        /// <summary>
        /// Opens the window on its own thread and returns once it is shown. A marquee bar shows no
        /// value; the other type shows the percent given to UpdateProgress.
        /// </summary>
        public void Show(ProgressBarType type, string text)
        {
            progressBar.Style = type == ProgressBarType.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            lblText.Text = text;

            using (ManualResetEvent shown = new ManualResetEvent(false))
            {
                Shown += (sender, e) => shown.Set();
                windowThread = new Thread(() => Application.Run(this));
                windowThread.IsBackground = true;
                windowThread.SetApartmentState(ApartmentState.STA);
                windowThread.Start();
                shown.WaitOne();
            }
        }

        public void UpdateProgress(int percent, string text)
        {
            if (!IsOpen())
                return;

            Invoke((MethodInvoker)(() =>
            {
                if (progressBar.Style != ProgressBarStyle.Marquee)
                    progressBar.Value = Math.Max(0, Math.Min(100, percent));
                lblText.Text = text;
            }));
        }

        /// <summary>
        /// Closes the window, which ends its message loop and its thread. A second call does
        /// nothing.
        /// </summary>
        public void CloseAndExist()
        {
            if (!IsOpen())
                return;

            Invoke((MethodInvoker)Close);
        }

        private bool IsOpen()
        {
            return windowThread != null && !IsDisposed && IsHandleCreated;
        }
    }
}
