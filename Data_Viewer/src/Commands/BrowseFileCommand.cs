/*
 * Wraps an open-file dialog as a WPF command whose callback receives the chosen paths. The
 * constructor picks the mode: an Action<string[]> callback turns multi-selection on and gets every
 * path, while an Action<string> callback turns it off and is wrapped to get only the first path.
 * Execute builds a new dialog on each call from DefaultExtension and Filter. It uses the command
 * parameter as the starting folder when that names an existing directory, and calls the callback
 * only when the user confirms.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Data_Viewer.Commands
{
    public class BrowseFileCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public string DefaultExtension { get; set; }
        public Action<string[]> OnExecute { get; private set; }
        public string Filter { get; set; }
        private bool MultiSelectionAllowed { get; set; }

        #region Constructors
        /// <summary>
        /// OnExecute has a private setter and is set only by the two callback constructors, so
        /// Execute opens no dialog for instances built by this one or the next.
        /// </summary>
        public BrowseFileCommand() { }

        public BrowseFileCommand(string DefaultExtension, string Filter)
        {
            this.DefaultExtension = DefaultExtension;
            this.Filter = Filter;
        }

        /// <summary>
        /// Open a dialog to browse one or more files. Returns paths to all selected files
        /// </summary>
        public BrowseFileCommand(string DefaultExtension, string Filter, Action<string[]> OnExecute) : this(DefaultExtension, Filter)
        {
            this.OnExecute = OnExecute;
            this.MultiSelectionAllowed = true;
        }

        /// <summary>
        /// Opens a dialog to browse a single file
        /// </summary>
        public BrowseFileCommand(string DefaultExtension, string Filter, Action<string> OnExecute) : this(DefaultExtension, Filter)
        {
            this.OnExecute = (Fnames) =>
            {
                // Runs only after the dialog returned true with multi-selection off, so FileNames
                // holds the single chosen path.
                OnExecute(Fnames[0]);
            };
            this.MultiSelectionAllowed = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// We don't disable anything!
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (OnExecute == null) return;

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = this.DefaultExtension;
            dialog.Filter = this.Filter;
            dialog.Multiselect = this.MultiSelectionAllowed;

            if(parameter != null)
            {
                // If the paramter is specified, set the initial directory to it
                string folder = parameter.ToString();
                if (Directory.Exists(folder))
                {
                    dialog.InitialDirectory = folder;
                }
            }

            if (dialog.ShowDialog() == true)
            {
                OnExecute(dialog.FileNames);
            }
        }
        #endregion
    }
}
