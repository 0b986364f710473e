using Data_Viewer.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Data_Viewer
{
    /// <summary>
    /// Finds a free name for a new query file or folder: the path itself when nothing of that name
    /// exists, else "name (2).ext", "name (3).ext", ... in the same folder.
    /// </summary>
    public static class GenerateFileName
    {
        public static string NextAvailableFilename(string path)
        {
            return NextAvailable(path, Path.GetDirectoryName(path), p => File.Exists(p));
        }

        /// <summary>
        /// Also skips the names that the open tabs show (their Header without the trailing " *"
        /// of an unsaved tab), so a new tab never repeats one.
        /// </summary>
        public static string NextAvailableFilename(string path, ObservableCollection<SQLExecuterVM.QueryTab> tabs, string localPath)
        {
            return NextAvailable(path, localPath, p => File.Exists(p) || tabs.Any(t => t.Header != null
                && (t.Header.EndsWith(" *") ? t.Header.Substring(0, t.Header.Length - 2) : t.Header) == Path.GetFileNameWithoutExtension(p)));
        }

        public static string NextAvailableFoldername(string path)
        {
            return NextAvailable(path, Path.GetDirectoryName(path), p => Directory.Exists(p));
        }

        private static string NextAvailable(string path, string folder, Func<string, bool> taken)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string candidate = path;
            for (int i = 2; taken(candidate); i++)
            {
                candidate = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return candidate;
        }
    }
}
