using System.Windows.Input;

namespace Data_Viewer.Models.SQL
{
    /// <summary>
    /// A query folder offered by the save-query window.
    /// </summary>
    public class Library
    {
        public string LibraryName { get; set; }
        public string LibraryPath { get; set; }
        public ICommand SaveCommand { get; set; }
    }
}
