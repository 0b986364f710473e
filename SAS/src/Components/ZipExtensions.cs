using System;
using System.IO;
using System.IO.Compression;

namespace Components
{
    public static class ZipExtensions
    {
        /// <summary>
        /// Extracts every entry of the zip file into the folder, overwriting existing files.
        /// Entries that would resolve outside the folder, e.g. "../x.txt", throw IOException.
        /// </summary>
        public static void UnZipAll(string zipPath, string destDir)
        {
            string baseDir = Path.GetFullPath(destDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string fullPath = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
                    if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Extracting zip entry would have resulted in a file outside the specified destination directory.");

                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    // An empty Name marks a folder entry, which only needs its folder.
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(fullPath, true);
                }
            }
        }
    }
}
