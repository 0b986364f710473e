using CommonWPF.Views.Windows;
using Data_Viewer.Models.SQL;
using Data_Viewer.ViewModels.SQL;
using System.Collections.Generic;

namespace Data_Viewer.Views.Windows.SQL
{
    /// <summary>
    /// Saves a query into one of the query folders, or anywhere through a file dialog. The caller
    /// reads ssvm.SavedPath after the window closes; null means nothing was saved.
    /// </summary>
    public partial class SaveSQLWindow : ChromeWindow
    {
        public SaveSQLViewModel ssvm;

        public SaveSQLWindow(List<Library> libraries, string sql, string localPath)
        {
            InitializeComponent();

            ssvm = new SaveSQLViewModel(libraries, sql, localPath);
            DataContext = ssvm;
        }
    }
}
