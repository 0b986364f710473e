/*
 * Holds the settings and data for comparing pairs of files. FilesComparison carries option flags
 * plus two lists of pairs, one of them for excluded pairs. Each FileComparison records the path,
 * document path, name and size of two files and owns one DiffReport for the result. The two file
 * types are not stored: they are worked out from the path's extension on every read, so they
 * follow any change to FilePath1 or FilePath2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.Security.Policy;
using File = System.IO.File;
using System.Security.Permissions;
using System.Runtime.Hosting;
using System.Net.NetworkInformation;

namespace WordCompare
{
    public static partial class CompareDocs
    {
        public partial class FilesComparison
        {
            public bool CreateExcelDiffReport { get; set; } = true;
            public bool ExcludeLargeFiles { get; set; } = true;
            public bool SortVariables { get; set; } = true;
            public bool SortObservations { get; set; } = true;
            public bool FewPages { get; set; } = true;
            /// <summary>
            /// Both lists start empty rather than null, so pairs can be added straight away.
            /// </summary>
            public List<FileComparison> ListFileComparison { get; set; } = new List<FileComparison>();
            public List<FileComparison> ExcludedFiles { get; set; } = new List<FileComparison>();
        }

        public class FileComparison
        {
            public string FilePath1 { get; set; }
            public string FileDocPath1 { get; set; }
            public String FileName1 { get; set; }
            public long FileSize1 { get; set; }
            public string FilePath2 { get; set; }
            public string FileDocPath2 { get; set; }
            public String FileName2 { get; set; }
            public long FileSize2 { get; set; }
            public enum FileType { rtf, sas, sas7bdat, unknown };
            public FileType FileType1 {
                get { return FileTypeFromPath(FilePath1);}
            }
            public FileType FileType2 { 
                get { return FileTypeFromPath(FilePath2); }
            }

            /// <summary>
            /// Compares the extension case-insensitively under the invariant culture, so "T1.RTF"
            /// gives rtf. A path with no extension or any other extension gives unknown. A null
            /// path makes the FileInfo constructor throw, so reading FileType1 or FileType2 before
            /// the matching path is set fails.
            /// </summary>
            private FileType FileTypeFromPath(string path)
            {
                FileInfo fileInf = new FileInfo(path);
                if (fileInf.Extension.Equals(".rtf", StringComparison.InvariantCultureIgnoreCase))
                    return FileType.rtf;
                else if (fileInf.Extension.Equals(".sas", StringComparison.InvariantCultureIgnoreCase))
                    return FileType.sas;
                else if (fileInf.Extension.Equals(".sas7bdat", StringComparison.InvariantCultureIgnoreCase))
                    return FileType.sas7bdat;
                else
                    return FileType.unknown;
            }
            /// <summary>
            /// Each pair gets its own new, empty report when it is created.
            /// </summary>
            public DiffReport Diff { get; set; } = new DiffReport();
        }

        public partial class DiffReport
        {
            public string DiffReportPath { get; set; }
            public int TotalNumberOfDiff { get; set; }
            /// <summary>
            /// The sizes and page counts are nullable and stay null until something assigns them.
            /// </summary>
            public long? FilePath1Size { get; set; }
            public long? FilePath2Size { get; set; }
            public int? File1NumPages { get; set; }
            public int? File2NumPages { get; set; }
        }
    }
}
