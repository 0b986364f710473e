// Stands in for the Document, Range and Revision of Microsoft.Office.Interop.Word (Word's COM
// interop). A document holds its text the way Word's Range.Text shows it: each paragraph ends with
// '\r', an explicit page break is '\f', a manual line break '\v', a tab '\t'. A range is a pair of
// offsets into that text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        internal readonly Application App;
        internal string Text;
        internal readonly List<Revision> RevisionList;

        internal Document(Application app, string content, List<Revision> revisions)
        {
            App = app;
            Text = content;
            RevisionList = revisions;
            Windows = new Windows(app);
        }

        public Range Content => new Range(this, 0, Text.Length);
        public Revisions Revisions => new Revisions(RevisionList);
        public Sections Sections { get; } = new Sections();
        public Windows Windows { get; }
        public Window ActiveWindow { get; } = new Window();

        /// <summary>wdStatisticPages: the explicit page breaks plus one.</summary>
        public int ComputeStatistics(WdStatistic Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            if (Statistic != WdStatistic.wdStatisticPages)
            {
                throw new NotSupportedException("Only the page count is computed.");
            }
            return Text.Count(c => c == '\f') + 1;
        }

        /// <summary>Writes a .docx (wdFormatXMLDocument, or no format given), overwriting the file.</summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            if (!Application.IsMissing(FileFormat) && Convert.ToInt32(FileFormat) != (int)WdSaveFormat.wdFormatXMLDocument)
            {
                throw new NotSupportedException("Only .docx files are written.");
            }
            DocumentFile.WriteDocx(this, FileName.ToString());
        }

        /// <summary>Closes the document without saving; the previous document becomes active.</summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            App.Close(this);
        }

        public void Close(object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            App.Close(this);
        }

        /// <summary>A collapsed range at the start of a page or line (paragraph): the Count-th one
        /// (wdGoToFirst), the Count-th after the one holding position from (wdGoToNext), or the last.</summary>
        internal Range GoTo(int from, object what, object which, object count)
        {
            WdGoToItem item = Application.IsMissing(what) ? WdGoToItem.wdGoToPage : (WdGoToItem)Convert.ToInt32(what);
            if (item != WdGoToItem.wdGoToPage && item != WdGoToItem.wdGoToLine)
            {
                throw new NotSupportedException("Only pages and lines are gone to.");
            }
            char mark = item == WdGoToItem.wdGoToPage ? '\f' : '\r';
            List<int> starts = new List<int> { 0 };
            for (int i = 0; i < Text.Length; i++)
            {
                // A page follows every page break; a paragraph follows a paragraph mark unless it ends the text.
                if (Text[i] == mark && (mark == '\f' || i + 1 < Text.Length))
                {
                    starts.Add(i + 1);
                }
            }
            int n = Application.IsMissing(count) ? 1 : Convert.ToInt32(count);
            int index;
            switch (Application.IsMissing(which) ? WdGoToDirection.wdGoToFirst : (WdGoToDirection)Convert.ToInt32(which))
            {
                case WdGoToDirection.wdGoToFirst:
                    index = n - 1;
                    break;
                case WdGoToDirection.wdGoToNext:
                    index = starts.FindLastIndex(s => s <= from) + n;
                    break;
                case WdGoToDirection.wdGoToLast:
                    index = starts.Count - 1;
                    break;
                default:
                    throw new NotSupportedException("Only first, next and last are gone to.");
            }
            int start = starts[Math.Max(0, Math.Min(index, starts.Count - 1))];
            return new Range(this, start, start);
        }

        /// <summary>Replaces the text between start and end; later revisions move with the text,
        /// revisions in the replaced text are dropped.</summary>
        internal void Replace(int start, int end, string text)
        {
            Text = Text.Substring(0, start) + text + Text.Substring(end);
            RevisionList.RemoveAll(r => r.End > start && r.Start < end);
            foreach (Revision revision in RevisionList.Where(r => r.Start >= end))
            {
                revision.Start += text.Length - (end - start);
                revision.End += text.Length - (end - start);
            }
        }
    }

    public class Range
    {
        private readonly Document document;

        internal Range(Document document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
        }

        public int Start { get; set; }
        public int End { get; set; }
        public string Text => document.Text.Substring(Start, End - Start);

        /// <summary>Clamps both ends to the text, with Start no later than End.</summary>
        public void SetRange(int Start, int End)
        {
            this.Start = Math.Max(0, Math.Min(Start, document.Text.Length));
            this.End = Math.Max(this.Start, Math.Min(End, document.Text.Length));
        }

        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null)
        {
            return document.GoTo(Start, What, Which, Count);
        }

        /// <summary>The selection becomes this range, in its document made active.</summary>
        public void Select()
        {
            document.App.Activate(document);
            document.App.Selection.Set(document, Start, End);
        }

        /// <summary>wdActiveEndPageNumber: the page breaks before End plus one.</summary>
        public dynamic get_Information(WdInformation Type)
        {
            if (Type != WdInformation.wdActiveEndPageNumber)
            {
                throw new NotSupportedException("Only the page number of the end is given.");
            }
            int breaks = 0;
            for (int i = 0; i < End; i++)
            {
                breaks += document.Text[i] == '\f' ? 1 : 0;
            }
            return breaks + 1;
        }
    }

    /// <summary>One tracked change: an insertion or deletion of text inside one paragraph.</summary>
    public class Revision
    {
        private readonly Document document;
        internal int Start, End;
        internal readonly string Author;
        internal readonly DateTime Date;

        internal Revision(Document document, WdRevisionType type, int start, int end, string author, DateTime date)
        {
            this.document = document;
            Type = type;
            Start = start;
            End = end;
            Author = author;
            Date = date;
        }

        public WdRevisionType Type { get; }
        public Range Range => new Range(document, Start, End);
    }

    public class Revisions : IEnumerable<Revision>
    {
        private readonly List<Revision> revisions;

        internal Revisions(List<Revision> revisions)
        {
            this.revisions = revisions;
        }

        public int Count => revisions.Count;

        public IEnumerator<Revision> GetEnumerator()
        {
            return revisions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Layout state: orientation is written by SaveAs; the windows only show in Word.
    public class Sections
    {
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class PageSetup
    {
        public WdOrientation Orientation { get; set; } = WdOrientation.wdOrientPortrait;
    }

    public class Windows
    {
        internal Windows(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
    }

    public class Window
    {
        public View View { get; } = new View();
    }

    public class View
    {
        public bool ReadingLayout { get; set; }
    }
}
