// Part of the stand-in for Microsoft.Office.Interop.Word (Word's COM interop): reads .docx
// (DocumentFormat.OpenXml), .rtf (a small reader written here: no served package reads RTF) and text
// files into a document's text and revisions, and writes a document as .docx with w:ins/w:del.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Turns a file's bytes into a document's plain text and tracked revisions, picking a reader by
    /// the leading bytes, and writes that text and its revisions back as a minimal .docx.
    /// Formatting, styles, headers and footnotes are kept neither on reading nor on writing,
    /// whereas Word keeps them when it opens and saves a file.
    /// </summary>
    internal static class DocumentFile
    {
        /// <summary>The file's kind comes from its first bytes: a zip package is read as .docx,
        /// "{\rtf" as RTF, a binary .doc is refused; anything else is text.</summary>
        public static Document Read(Application app, string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The file '" + path + "' doesn't exist.", path);
            }
            byte[] bytes = File.ReadAllBytes(path);
            Document document = new Document(app, string.Empty, new List<Revision>());
            if (StartsWith(bytes, 0x50, 0x4B, 0x03, 0x04))
            {
                ReadDocx(document, path);
            }
            else if (StartsWith(bytes, 0xD0, 0xCF, 0x11, 0xE0))
            {
                // Word itself opens binary .doc files; this stub refuses them.
                throw new NotSupportedException("Binary Word files (.doc) cannot be read: '" + path + "'.");
            }
            else
            {
                document.Text = StartsWith(bytes, (byte)'{', (byte)'\\', (byte)'r', (byte)'t', (byte)'f') ? ReadRtf(bytes) : ReadText(bytes);
            }
            // An empty file keeps empty text here, while a Word document always holds at least one
            // paragraph mark.
            if (document.Text.Length > 0 && !document.Text.EndsWith("\r"))
            {
                document.Text += "\r";
            }
            return document;
        }

        private static bool StartsWith(byte[] bytes, params byte[] start)
        {
            return bytes.Length >= start.Length && start.Select((b, i) => bytes[i] == b).All(same => same);
        }

        /// <summary>Every paragraph of the body in order, table cells included. Text inside w:ins is
        /// inserted, w:delText inside w:del deleted: each w:ins/w:del is one revision.</summary>
        private static void ReadDocx(Document document, string path)
        {
            StringBuilder text = new StringBuilder();
            using (WordprocessingDocument package = WordprocessingDocument.Open(path, false))
            {
                ReadElement(package.MainDocumentPart.Document.Body, document, text);
            }
            document.Text = text.ToString();
        }

        private static void ReadElement(OpenXmlElement element, Document document, StringBuilder text)
        {
            foreach (OpenXmlElement child in element.ChildElements)
            {
                switch (child)
                {
                    case W.Paragraph paragraph:
                        ReadElement(paragraph, document, text);
                        W.SectionProperties section = paragraph.ParagraphProperties?.SectionProperties;
                        // A section break other than a continuous one starts a new page.
                        if (section != null && section.GetFirstChild<W.SectionType>()?.Val?.Value != W.SectionMarkValues.Continuous)
                        {
                            text.Append('\f');
                        }
                        text.Append('\r');
                        break;
                    case W.Text t:
                        text.Append(t.Text);
                        break;
                    case W.DeletedText t:
                        text.Append(t.Text);
                        break;
                    case W.TabChar _:
                        text.Append('\t');
                        break;
                    case W.Break b:
                        text.Append(b.Type?.Value == W.BreakValues.Page ? '\f' : '\v');
                        break;
                    case W.InsertedRun _:
                    case W.DeletedRun _:
                        int start = text.Length;
                        ReadElement(child, document, text);
                        W.RunTrackChangeType change = (W.RunTrackChangeType)child;
                        document.RevisionList.Add(new Revision(document, child is W.InsertedRun ? WdRevisionType.wdRevisionInsert : WdRevisionType.wdRevisionDelete,
                            start, text.Length, change.Author?.Value, change.Date?.Value ?? DateTime.Now));
                        break;
                    case W.ParagraphProperties _:
                    case W.RunProperties _:
                    case W.SectionProperties _:
                    case AlternateContentFallback _:
                        break;
                    default:
                        ReadElement(child, document, text);
                        break;
                }
            }
        }

        /// <summary>Plain text: CRLF, LF and CR become paragraph marks. UTF-8 when the bytes are
        /// valid UTF-8 (a byte order mark is honoured), else ISO-8859-1.</summary>
        private static string ReadText(byte[] bytes)
        {
            string text;
            try
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (DecoderFallbackException)
            {
                text = Encoding.GetEncoding(28591).GetString(bytes);
            }
            return text.Replace("\r\n", "\r").Replace('\n', '\r');
        }

        /// <summary>Groups that hold no text of the body.</summary>
        private static readonly HashSet<string> SkippedGroups = new HashSet<string> { "fonttbl", "colortbl", "stylesheet", "info", "pict", "footnote", "fldinst" };

        /// <summary>The text of an RTF file. \par and \row end a paragraph, \cell and \tab give a tab,
        /// \line a line break, \page and \sect a page break. \'hh is a byte in the \ansicpg code
        /// page, \uN a Unicode character followed by \ucN fallback characters that are skipped.</summary>
        private static string ReadRtf(byte[] bytes)
        {
            string rtf = Encoding.GetEncoding(28591).GetString(bytes);
            StringBuilder text = new StringBuilder();
            List<byte> codePageBytes = new List<byte>();
            Encoding codePage = Encoding.GetEncoding(1252);
            Stack<(bool, int)> groups = new Stack<(bool, int)>();
            bool skip = false, groupStart = false;
            int fallback = 1, toSkip = 0, i = 0;

            void Emit(string s)
            {
                if (codePageBytes.Count > 0)
                {
                    text.Append(codePage.GetString(codePageBytes.ToArray()));
                    codePageBytes.Clear();
                }
                if (!skip)
                {
                    text.Append(s);
                }
            }

            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{' || c == '}')
                {
                    Emit(string.Empty);
                    if (c == '{')
                    {
                        groups.Push((skip, fallback));
                    }
                    else if (groups.Count > 0)
                    {
                        (skip, fallback) = groups.Pop();
                    }
                    groupStart = c == '{';
                    toSkip = 0;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    continue;
                }
                bool first = groupStart;
                groupStart = false;
                if (c != '\\' || i >= rtf.Length)
                {
                    if (toSkip > 0) { toSkip--; continue; }
                    Emit(c.ToString());
                    continue;
                }
                c = rtf[i];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
                {
                    int wordStart = i;
                    while (i < rtf.Length && (rtf[i] >= 'a' && rtf[i] <= 'z' || rtf[i] >= 'A' && rtf[i] <= 'Z')) i++;
                    string word = rtf.Substring(wordStart, i - wordStart);
                    int numberStart = i;
                    if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i]))) i++;
                    while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                    int? number = i > numberStart ? int.Parse(rtf.Substring(numberStart, i - numberStart)) : (int?)null;
                    if (i < rtf.Length && rtf[i] == ' ') i++;
                    if (first && (SkippedGroups.Contains(word) || word.StartsWith("header") || word.StartsWith("footer")))
                    {
                        skip = true;
                        continue;
                    }
                    if (toSkip > 0) { toSkip--; continue; }
                    switch (word)
                    {
                        case "par": case "row": Emit("\r"); break;
                        case "cell": case "tab": Emit("\t"); break;
                        case "line": Emit("\v"); break;
                        case "page": case "sect": Emit("\f"); break;
                        case "ansicpg": Emit(string.Empty); codePage = Encoding.GetEncoding(number ?? 1252); break;
                        case "uc": fallback = number ?? 1; break;
                        case "u": Emit(((char)(number < 0 ? number + 65536 : number ?? '?')).ToString()); toSkip = fallback; break;
                        case "bin": i += number ?? 0; break;
                    }
                    continue;
                }
                i++;
                if (c == '*')
                {
                    // An ignorable destination: the whole group is skipped.
                    skip = true;
                    continue;
                }
                if (c == '\'')
                {
                    string hex = i + 2 <= rtf.Length ? rtf.Substring(i, 2) : "3F";
                    i += 2;
                    if (toSkip > 0) { toSkip--; continue; }
                    if (!skip)
                    {
                        codePageBytes.Add(Convert.ToByte(hex, 16));
                    }
                    continue;
                }
                if (toSkip > 0) { toSkip--; continue; }
                switch (c)
                {
                    case '\\': case '{': case '}': Emit(c.ToString()); break;
                    case '~': Emit("\u00A0"); break;
                    case '_': Emit("\u2011"); break;
                    case '\r': case '\n': Emit("\r"); break;
                }
            }
            Emit(string.Empty);
            return text.ToString();
        }

        /// <summary>One w:p per paragraph; revisions as w:ins (w:r/w:t) and w:del (w:r/w:delText);
        /// '\f' a page break, '\t' a tab, '\v' a line break; the page size last, landscape when set.</summary>
        public static void WriteDocx(Document document, string path)
        {
            string text = document.Text;
            W.Body body = new W.Body();
            List<Revision> revisions = document.RevisionList.OrderBy(r => r.Start).ToList();
            int id = 0, paragraphStart = 0;
            while (paragraphStart < text.Length || body.ChildElements.Count == 0)
            {
                int mark = text.IndexOf('\r', paragraphStart);
                int paragraphEnd = mark < 0 ? text.Length : mark;
                W.Paragraph paragraph = new W.Paragraph();
                int position = paragraphStart;
                foreach (Revision revision in revisions.Where(r => r.End > paragraphStart && r.Start < paragraphEnd))
                {
                    int start = Math.Max(revision.Start, paragraphStart), end = Math.Min(revision.End, paragraphEnd);
                    AddRun(paragraph, text, position, start, false);
                    bool deleted = revision.Type == WdRevisionType.wdRevisionDelete;
                    W.RunTrackChangeType change = deleted ? (W.RunTrackChangeType)new W.DeletedRun() : new W.InsertedRun();
                    change.Id = (id++).ToString();
                    change.Author = revision.Author ?? string.Empty;
                    change.Date = revision.Date;
                    AddRun(change, text, start, end, deleted);
                    paragraph.Append(change);
                    position = end;
                }
                AddRun(paragraph, text, position, paragraphEnd, false);
                body.Append(paragraph);
                paragraphStart = paragraphEnd + 1;
            }
            bool landscape = document.Sections.PageSetup.Orientation == WdOrientation.wdOrientLandscape;
            // The page size is fixed and only swapped for landscape, whatever size the document
            // was read with; Word saves the document's own page size.
            body.Append(new W.SectionProperties(new W.PageSize
            {
                Width = landscape ? 16838U : 11906U,
                Height = landscape ? 11906U : 16838U,
                Orient = landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait
            }));
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                package.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        /// <summary>Appends one w:r with the text between start and end, if there is any.</summary>
        private static void AddRun(OpenXmlElement parent, string text, int start, int end, bool deleted)
        {
            W.Run run = new W.Run();
            StringBuilder pending = new StringBuilder();
            void Flush()
            {
                if (pending.Length > 0)
                {
                    run.Append(deleted ? (OpenXmlElement)new W.DeletedText(pending.ToString()) { Space = SpaceProcessingModeValues.Preserve }
                        : new W.Text(pending.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    pending.Clear();
                }
            }
            for (int i = start; i < end; i++)
            {
                char c = text[i];
                if (c == '\t' || c == '\v' || c == '\f')
                {
                    Flush();
                    run.Append(c == '\t' ? new W.TabChar() : c == '\v' ? new W.Break() : (OpenXmlElement)new W.Break { Type = W.BreakValues.Page });
                }
                else if (c >= ' ' && c != '\uFFFE' && c != '\uFFFF')
                {
                    // Other control characters cannot stand in XML.
                    pending.Append(c);
                }
            }
            Flush();
            if (run.HasChildren)
            {
                parent.Append(run);
            }
        }
    }
}
