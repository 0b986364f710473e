// Stands in for Microsoft.Office.Interop.Word, the COM interop of Word, which needs an installed
// Word. This replacement does the work itself on real files: it opens .docx (DocumentFormat.OpenXml),
// .rtf, .sas and text files, compares two documents word by word (DiffPlex) into a new document with
// insert and delete revisions, saves it as .docx and reads revisions back. Nothing is laid out: pages
// are split at explicit page breaks only, and a line is a paragraph. Window state is kept as state.
// "Not given" is null, Type.Missing or Missing.Value.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A Word instance without a window.</summary>
    public class Application
    {
        /// <summary>Open documents in the order they were last activated: the last one is active.</summary>
        internal readonly List<Document> Opened = new List<Document>();
        /// <summary>Copy and PasteAndFormat go through this field, not the system clipboard: the
        /// compare runs on a worker thread, and clipboard calls need an STA thread.</summary>
        internal string Clipboard = string.Empty;

        public Application()
        {
            Documents = new Documents(this);
            Selection = new Selection(this);
        }

        public bool Visible { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Documents Documents { get; }
        public Selection Selection { get; }

        public Document ActiveDocument
        {
            get
            {
                if (Opened.Count == 0)
                {
                    throw new InvalidOperationException("No document is open.");
                }
                return Opened[Opened.Count - 1];
            }
        }

        /// <summary>Closes every document without saving.</summary>
        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            Opened.Clear();
            Selection.Set(null, 0, 0);
        }

        /// <summary>A new active document that holds the original text with the revised text's
        /// changes as insert and delete revisions, compared word by word. The inputs stay unchanged.
        /// Word level whatever Granularity says; the other options are accepted and ignored.</summary>
        public Document CompareDocuments(Document OriginalDocument, Document RevisedDocument,
            WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
            WdGranularity Granularity = WdGranularity.wdGranularityWordLevel, bool CompareFormatting = true,
            bool CompareCaseChanges = true, bool CompareWhitespace = true, bool CompareTables = true,
            bool CompareHeaders = true, bool CompareFootnotes = true, bool CompareTextboxes = true,
            bool CompareFields = true, bool CompareComments = true, bool CompareMoves = true,
            string RevisedAuthor = "", bool IgnoreAllComparisonWarnings = false)
        {
            Document result = DocumentCompare.Compare(this, OriginalDocument.Text, RevisedDocument.Text, RevisedAuthor);
            Activate(result);
            return result;
        }

        internal void Activate(Document document)
        {
            Opened.Remove(document);
            Opened.Add(document);
            Selection.Set(document, 0, 0);
        }

        internal void Close(Document document)
        {
            Opened.Remove(document);
            Selection.Set(Opened.Count > 0 ? ActiveDocument : null, 0, 0);
        }

        internal static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }
    }

    public class Documents
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>Reads a .docx, .rtf or text file into a new active document.</summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            Document document = DocumentFile.Read(application, FileName.ToString());
            application.Activate(document);
            return document;
        }

        public Document OpenNoRepairDialog(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            return Open(FileName);
        }

        public Document OpenNoRepairDialog(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return Open(FileName);
        }

        /// <summary>A new empty active document.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            Document document = new Document(application, string.Empty, new List<Revision>());
            application.Activate(document);
            return document;
        }
    }

    /// <summary>The one selection of an Application: a stretch of the active document.</summary>
    public class Selection
    {
        private readonly Application application;
        private Document document;
        private int start, end;

        internal Selection(Application application)
        {
            this.application = application;
        }

        public string Text => document == null ? string.Empty : document.Text.Substring(start, end - start);
        public Sections Sections => document.Sections;

        /// <summary>Moves the selection to the page or line (paragraph) asked for and returns a
        /// collapsed range there.</summary>
        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null)
        {
            Range target = document.GoTo(start, What, Which, Count);
            Set(document, target.Start, target.Start);
            return target;
        }

        public void Copy()
        {
            application.Clipboard = Text;
        }

        /// <summary>Replaces the selection with the copied text.</summary>
        public void PasteAndFormat(WdRecoveryType Type)
        {
            document.Replace(start, end, application.Clipboard);
            Set(document, start + application.Clipboard.Length, start + application.Clipboard.Length);
        }

        /// <summary>Widens the selection to whole paragraphs; returns the characters added.</summary>
        public int Expand(object Unit = null)
        {
            string text = document.Text;
            int newStart = start == 0 ? 0 : text.LastIndexOf('\r', start - 1) + 1;
            int mark = text.IndexOf('\r', end > start ? end - 1 : end);
            int newEnd = mark < 0 ? text.Length : mark + 1;
            int added = start - newStart + newEnd - end;
            Set(document, newStart, newEnd);
            return added;
        }

        internal void Set(Document document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }
    }
}
