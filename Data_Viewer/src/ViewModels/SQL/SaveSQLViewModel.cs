/*
 * Lets the user save one SQL query string, either into a library chosen from a list or to a file
 * picked in a save dialog. The constructor stores the query and a fallback folder, then wires the
 * view model's own SaveAsCommand and every library's SaveCommand to the same OnSaveCommand
 * handler. OnSaveCommand branches on SelectedLibrary: with a library it writes straight into that
 * library's folder, and without one it opens a SaveFileDialog seeded from the fallback folder. A
 * successful write records the target in SavedPath and closes the window passed as the command
 * parameter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using Data_Viewer.Properties;
using Data_Viewer.ViewModels.Core;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using System.IO;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using Data_Viewer.Models.SQL;
using Data_Viewer.Commands;
using Microsoft.Win32;


namespace Data_Viewer.ViewModels.SQL
{
    public class SaveSQLViewModel : INotifyPropertyChanged
    {
        #region Backing Fields

        private ObservableCollection<Library> _libraries;  //for library collection
        private Library _selectedLibrary;
        private ICommand _saveAsCommand;
        private string _sqlQuery; //for SQL query to save
        private string _localPath; //to save local path

        #endregion Backing Fields


        #region Properties
        //#Library Collection observable list
        public ObservableCollection<Library> Libraries
        {
            get { return _libraries; }
            set
            {
                _libraries = value;
                OnPropertyChanged("Libraries");
            }
        }

        //#selected library
        public Library SelectedLibrary
        {
            get { return _selectedLibrary; }
            set
            {
                _selectedLibrary = value;
                OnPropertyChanged("SelectedLibrary");
            }
        }

        //command to save the query to a chosen file
        public ICommand SaveAsCommand { get => _saveAsCommand; set { _saveAsCommand = value; OnPropertyChanged("SaveAsCommand"); } }
       
        /// <summary>
        /// Gets the path the SQL query was saved to
        /// </summary>
        public string SavedPath { get; private set; }
        #endregion Properties


        #region Constructor
        /// <summary>
        /// The libraries list is copied into a new ObservableCollection, so later changes to the
        /// caller's list do not show up in Libraries.
        /// </summary>
        public SaveSQLViewModel(List<Library> libraries, string sqlQuery, string localPath)
        {
            _sqlQuery = sqlQuery;
            _localPath = localPath;
            SaveAsCommand = new ExecuteCommands((param) => OnSaveCommand(param), true);

            // Every library gets a command that calls OnSaveCommand. That handler picks its target
            // from SelectedLibrary, so the folder used is whichever library is selected when the
            // command runs.
            foreach (Library Lib in libraries)
            {
                Lib.SaveCommand = new ExecuteCommands((param) => OnSaveCommand(param), true);
            }
            Libraries = new ObservableCollection<Library>(libraries);
            
        }

        #endregion Constructor
        
        public void OnSaveCommand(object window)
        {
            // A null SelectedLibrary leaves the path null, which sends control to the dialog
            // branch below.
            var selectedLibraryPath = SelectedLibrary == null ? null : SelectedLibrary.LibraryPath;

            if (selectedLibraryPath != null)
            {
                // Path.Combine joins the library folder with "Query.sql". For example, a folder
                // "Lib" gives "Lib\Query.sql", and that result is then passed through
                // GenerateFileName.NextAvailableFilename to get the final name.
                selectedLibraryPath = GenerateFileName.NextAvailableFilename(Path.Combine(selectedLibraryPath.ToString(), "Query.sql"));

                // File.WriteAllText creates the file, or overwrites it if it exists, without
                // asking the user.
                File.WriteAllText(selectedLibraryPath.ToString(), _sqlQuery);

                SavedPath = selectedLibraryPath.ToString();

                // Closing happens only when the command was given a window parameter.
                if (window != null)
                {
                    var chromeWindow = window as CommonWPF.Views.Windows.ChromeWindow;
                    chromeWindow.Close();
                }
            }
            else
            {
                // Open a save window 
                SaveFileDialog save = new SaveFileDialog();
                save.Filter = "SQL file (*.sql)|*.sql";
                save.InitialDirectory = _localPath;

                // Only the file-name part goes into the dialog, because InitialDirectory already
                // points it at the local folder.
                save.FileName = Path.GetFileName(GenerateFileName.NextAvailableFilename(Path.Combine(_localPath, "Query.sql")));

                // ShowDialog returns a nullable bool. On cancel nothing is written, and SavedPath
                // keeps its earlier value, which is null if nothing was ever saved.
                if (save.ShowDialog() == true)
                {
                    File.WriteAllText(save.FileName, _sqlQuery);

                    SavedPath = save.FileName;

                    // The window is closed only when the parameter really is a ChromeWindow; any
                    // other value is ignored.
                    var chromeWindow = window as CommonWPF.Views.Windows.ChromeWindow;
                    if (chromeWindow != null)
                    {
                        chromeWindow.Close();
                    }
                }
            }
          
           
        }

        #region INotifyPropertyChanged Methods
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name so bound views refresh; nothing happens if
        /// there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
        #endregion INotifyPropertyChanged Methods
       
    }
}
