/*
 * Adds zip extraction into a directory that may already hold files. When the directory does not
 * exist yet, or overwrite is false, the framework's own ExtractToDirectory does the work.
 * Otherwise each entry is written one at a time, overwriting files, after GetEntryPath resolves it
 * under the destination. The async variant follows the same steps but runs the extraction calls
 * through Task.Run.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Data_Viewer.Extensions
{
    public static class ZipExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!Directory.Exists(destinationDirectoryName))
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = GetEntryPath(destinationDirectoryName, file);
                // Directory entries such as "sub/" have an empty Name, and GetDirectoryName of
                // their resolved path "…\sub\" gives "…\sub", so only the folder is created.
                if (file.Name == "")
                {// Assuming Empty for Directory
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    continue;
                }
                // Parent folders must exist before ExtractToFile can create the file.
                Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                file.ExtractToFile(completeFileName, true);
            }
        }

        public async static Task ExtractToDirectoryAsync(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!Directory.Exists(destinationDirectoryName))
            {
                await Task.Run(() => archive.ExtractToDirectory(destinationDirectoryName));
                return;
            }
            
            if (!overwrite)
            {
                await Task.Run(() => archive.ExtractToDirectory(destinationDirectoryName));
                return;
            }

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = GetEntryPath(destinationDirectoryName, file);
                if (file.Name == "")
                {// Assuming Empty for Directory
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                // Entries are awaited one after another, so only one file is written at a time;
                // folder creation stays on the calling thread.
                await Task.Run(() => file.ExtractToFile(completeFileName, true));
            }
        }

        /// <summary>
        /// Resolves an entry to an absolute path and throws IOException unless it lies inside the
        /// destination, e.g. "C:\out" with "a/b.txt" gives "C:\out\a\b.txt", while "../x.txt" gives
        /// "C:\x.txt" and is rejected.
        /// </summary>
        private static string GetEntryPath(string destinationDirectoryName, ZipArchiveEntry entry)
        {
            string baseDir = Path.GetFullPath(destinationDirectoryName);
            // The trailing separator keeps a sibling such as "C:\out2\f" from passing the prefix
            // test for "C:\out".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Extracting zip entry would have resulted in a file outside the specified destination directory.");
            return fullPath;
        }
    }
}
