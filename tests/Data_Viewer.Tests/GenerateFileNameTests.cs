/*
 * Exercises the next-free-name helpers in new random temporary folders, so the only entries there
 * are the ones each test creates.
 */
using System.IO;
using Xunit;

namespace Data_Viewer.Tests
{
    public class GenerateFileNameTests
    {
        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void NewQueryFileTakesTheFirstFreeNumber()
        {
            string folder = NewFolder();
            string query = Path.Combine(folder, "Query.sql");
            // A name that is still free is returned as given.
            Assert.Equal(query, GenerateFileName.NextAvailableFilename(query));

            File.WriteAllText(query, "");
            File.WriteAllText(Path.Combine(folder, "Query (2).sql"), "");
            // A directory with the next candidate name also counts as taken.
            Directory.CreateDirectory(Path.Combine(folder, "Query (3).sql"));
            // Query.sql, Query (2).sql and Query (3).sql are all taken, which leaves (4).
            Assert.Equal(Path.Combine(folder, "Query (4).sql"), GenerateFileName.NextAvailableFilename(query));
        }

        [Fact]
        public void NewFolderNumbersTheWholeName()
        {
            string folder = NewFolder();
            string sub = Path.Combine(folder, "My.Folder");
            Directory.CreateDirectory(sub);
            // The dot in My.Folder is not split off as an extension: the number goes after the
            // whole name.
            Assert.Equal(Path.Combine(folder, "My.Folder (2)"), GenerateFileName.NextAvailableFoldername(sub));
        }
    }
}
