// Stands in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs).
// Only its folder-picker mode is used; it is shown as a Windows Forms FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// An open dialog in folder-picker mode. The Ensure…, AllowNonFileSystemItems, Multiselect and
    /// ShowPlacesList settings are kept: a folder browser only ever gives one existing folder.
    /// </summary>
    public class CommonOpenFileDialog
    {
        public string Title { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// The folder the dialog opens in.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The folder the dialog opens in when <see cref="InitialDirectory"/> is not set.
        /// </summary>
        public string DefaultDirectory { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        public bool EnsureFileExists { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool EnsureValidNames { get; set; }

        public bool Multiselect { get; set; }

        public bool ShowPlacesList { get; set; }

        /// <summary>
        /// The folder chosen.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (!IsFolderPicker)
                throw new NotSupportedException("This stand-in only picks folders.");
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }

    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }
}
