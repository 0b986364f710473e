using Data_Viewer.ViewModels;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Data_Viewer
{
    public static partial class GenerateFileName
    {
        /// <summary>
        /// Also skips the names that the open tabs show (their Header without the trailing " *"
        /// of an unsaved tab), so a new tab never repeats one. Candidates are made in localPath.
        /// </summary>
        public static string NextAvailableFilename(string path, ObservableCollection<SQLExecuterVM.QueryTab> tabs, string localPath)
        {
            return NextAvailable(path, localPath, Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), p => tabs.Any(t => t.Header != null
                && (t.Header.EndsWith(" *") ? t.Header.Substring(0, t.Header.Length - 2) : t.Header) == Path.GetFileNameWithoutExtension(p)));
        }
    }
}
