using System;
using System.IO;

namespace Data_Viewer
{
    /// <summary>
    /// Finds a free name for a new query file or folder: the path itself when no file or folder has
    /// its name, else "name (2).ext", "name (3).ext", ... in the same folder. The overload that also
    /// skips the names of open query tabs is in GenerateFileName.Tabs.cs.
    /// </summary>
    public static partial class GenerateFileName
    {
        public static string NextAvailableFilename(string path)
        {
            return NextAvailable(path, Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), p => false);
        }

        /// <summary>
        /// A folder name has no extension: "My.Folder" goes on as "My.Folder (2)".
        /// </summary>
        public static string NextAvailableFoldername(string path)
        {
            return NextAvailable(path, Path.GetDirectoryName(path), Path.GetFileName(path), "", p => false);
        }

        private static string NextAvailable(string path, string folder, string name, string extension, Func<string, bool> alsoTaken)
        {
            string candidate = path;
            for (int i = 2; File.Exists(candidate) || Directory.Exists(candidate) || alsoTaken(candidate); i++)
            {
                candidate = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return candidate;
        }
    }
}
