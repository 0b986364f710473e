/*
 * Summary figures for a comparison report: a mean of the per-page difference counts, plus the size
 * and page-count changes between the two files. The size and page-count inputs are nullable, and a
 * missing one makes the matching result null.
 */
using System;
using System.Linq;
using System.Collections.Generic;


namespace WordCompare
{
    /// <summary>
    /// Provides methods to support comparison between two Microsoft Word documents.
    /// </summary>
    public static partial class CompareDocs
    {
        
        public partial class DiffReport
        {
            public bool IgnoreDiffInProgramLine { get; set; } = true;
            public double MeanNumberOfDiffPerPageWithDiff
            {
                get
                {
                    // A report with no page entries yields 0 rather than dividing by zero.
                    if (NumberOfDiffPerPage.Count == 0)
                    {
                        return 0;
                    }
                    // Averages over pages that have an entry, with the double cast keeping the
                    // fraction; e.g. {3:2, 7:4} gives 6 / 2 = 3.0.
                    return (double)NumberOfDiffPerPage.Sum(x => x.Value) / NumberOfDiffPerPage.Count;
                }

            }
            public Dictionary<int, int> NumberOfDiffPerPage { get; set; } = new Dictionary<int, int>();
            public int? PercentChangeFileSize { 
                get {
                    if (FilePath1Size == null || FilePath2Size == null)
                    {
                        return null;
                    }
                    long size1 = 0;
                    long size2 = 0;
                    // The larger size is always the denominator, so the result lies in 0..100
                    // whichever file grew; e.g. 200 and 150 give 100 * 50 / 200 = 25.
                    if (FilePath1Size > FilePath2Size)
                    {
                        size1 = (long)FilePath1Size;
                        size2 = (long)FilePath2Size;
                    }
                    else
                    {
                        size1 = (long)FilePath2Size;
                        size2 = (long)FilePath1Size;
                    }
                    return (int)Math.Round(100 * (size1 - size2)*1.0 / size1);
                } 
            }

            public int? ChangeNumPages
            {
                get
                {
                    var size1 = 0;
                    var size2 = 0;
                    if (File1NumPages == null || File2NumPages == null)
                    {
                        return null;
                    }
                    
                    // The difference is never negative and does not say which file has more pages;
                    // e.g. 9 and 12 give 3.
                    if (File1NumPages > File2NumPages)
                    {
                        size1 = (int)File1NumPages;
                        size2 = (int)File2NumPages;
                    }
                    else
                    {
                        size1 = (int)File2NumPages;
                        size2 = (int)File1NumPages;
                    }
                    return size1 - size2;
                }
            }

            
        }
        
    }
}
