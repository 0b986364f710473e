/*
 * Builds a new fixed-size modal form on each ShowDialog call and seeds its text box from
 * SelectedPath. Browse replaces that text with a folder picked in the standard folder dialog. Only
 * OK copies the trimmed text back into SelectedPath. Any other close, including the title-bar
 * close box, reports Cancel and leaves SelectedPath as it was.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Components
{
    /// <summary>
    /// A folder dialog with a box where the path can be typed, beside a button that browses for
    /// it. The path set before ShowDialog is the start folder. ShowDialog returns OK or Cancel.
    /// </summary>
    public class FolderBrowserDialogPathEntry
    {
        public bool ShowNewFolderButton { get; set; } = true;

        public string Description { get; set; } = string.Empty;

        public string SelectedPath { get; set; } = string.Empty;

        public DialogResult ShowDialog()
        {
            using (Form form = new Form())
            {
                form.Text = "Select a folder";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(480, 110);

                Label description = new Label { Text = Description, AutoSize = true, Location = new Point(12, 12) };
                TextBox path = new TextBox { Text = SelectedPath, Location = new Point(12, 36), Width = 370 };
                Button browse = new Button { Text = "Browse...", Location = new Point(390, 34), Width = 78 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(312, 74) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(393, 74) };

                browse.Click += (sender, e) =>
                {
                    using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                    {
                        dialog.ShowNewFolderButton = ShowNewFolderButton;
                        dialog.Description = Description;
                        // The browser starts at whatever the box holds, so a typed path is
                        // honoured. Cancelling there leaves the text untouched.
                        dialog.SelectedPath = path.Text;
                        if (dialog.ShowDialog(form) == DialogResult.OK)
                        {
                            path.Text = dialog.SelectedPath;
                        }
                    }
                };

                // Enter presses OK and Escape presses Cancel; because each button carries a
                // DialogResult, a click closes the form with that result.
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[] { description, path, browse, ok, cancel });

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return DialogResult.Cancel;
                }
                // Trimming turns a box of only spaces into an empty SelectedPath, which is still
                // returned with OK.
                SelectedPath = path.Text.Trim();
                return DialogResult.OK;
            }
        }
    }
}
