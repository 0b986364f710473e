// Part of the stand-in for Microsoft.Office.Interop.Word (Word's COM interop): Application.
// CompareDocuments, a word-level compare through DiffPlex.
using System;
using System.Collections.Generic;
using System.Text;
using DiffPlex;
using DiffPlex.Chunkers;
using DiffPlex.Model;

namespace Microsoft.Office.Interop.Word
{
    internal static class DocumentCompare
    {
        /// <summary>Word pieces: runs of text between delimiters, the delimiters kept as pieces of
        /// their own. WordChunker does not split at '\r', so it would glue the words on both sides of
        /// a paragraph mark.</summary>
        private static readonly DelimiterChunker Words = new DelimiterChunker(new[] { ' ', '\t', '\v', '\f', '\r', '.', ',', ';', ':', '(', ')', '{', '}', '!', '?' });

        /// <summary>Compares paragraphs first, then the words inside each changed block (one word
        /// pass over a whole file is slow near the 15 MB that the caller allows). The result holds
        /// equal text once and, for each change, its deleted and then its inserted text. A maximal
        /// run of deleted (inserted) text inside one paragraph is one revision; a paragraph mark
        /// ends a run and is no revision itself.</summary>
        public static Document Compare(Application app, string original, string revised, string author)
        {
            StringBuilder text = new StringBuilder();
            List<(WdRevisionType?, int, int)> runs = new List<(WdRevisionType?, int, int)>();
            void Add(WdRevisionType? kind, string piece)
            {
                runs.Add((kind, text.Length, text.Length + piece.Length));
                text.Append(piece);
            }

            DiffResult paragraphs = Differ.Instance.CreateDiffs(original, revised, false, false, LineChunker.Instance);
            int a = 0;
            foreach (DiffBlock block in paragraphs.DiffBlocks)
            {
                for (; a < block.DeleteStartA; a++)
                {
                    Add(null, Paragraph(paragraphs.PiecesOld, a));
                }
                StringBuilder deleted = new StringBuilder(), inserted = new StringBuilder();
                for (int i = 0; i < block.DeleteCountA; i++)
                {
                    deleted.Append(Paragraph(paragraphs.PiecesOld, block.DeleteStartA + i));
                }
                for (int i = 0; i < block.InsertCountB; i++)
                {
                    inserted.Append(Paragraph(paragraphs.PiecesNew, block.InsertStartB + i));
                }
                DiffResult words = Differ.Instance.CreateDiffs(deleted.ToString(), inserted.ToString(), false, false, Words);
                int w = 0;
                foreach (DiffBlock change in words.DiffBlocks)
                {
                    for (; w < change.DeleteStartA; w++)
                    {
                        Add(null, words.PiecesOld[w]);
                    }
                    for (int i = 0; i < change.DeleteCountA; i++)
                    {
                        Add(WdRevisionType.wdRevisionDelete, words.PiecesOld[change.DeleteStartA + i]);
                    }
                    for (int i = 0; i < change.InsertCountB; i++)
                    {
                        Add(WdRevisionType.wdRevisionInsert, words.PiecesNew[change.InsertStartB + i]);
                    }
                    w = change.DeleteStartA + change.DeleteCountA;
                }
                for (; w < words.PiecesOld.Count; w++)
                {
                    Add(null, words.PiecesOld[w]);
                }
                a = block.DeleteStartA + block.DeleteCountA;
            }
            for (; a < paragraphs.PiecesOld.Count; a++)
            {
                Add(null, Paragraph(paragraphs.PiecesOld, a));
            }

            Document document = new Document(app, text.ToString(), new List<Revision>());
            DateTime date = DateTime.Now;
            Revision last = null;
            foreach ((WdRevisionType? kind, int start, int end) in runs)
            {
                for (int i = start; i < end; i++)
                {
                    if (kind == null || text[i] == '\r')
                    {
                        continue;
                    }
                    if (last != null && last.Type == kind && last.End == i)
                    {
                        last.End++;
                    }
                    else
                    {
                        last = new Revision(document, kind.Value, i, i + 1, author, date);
                        document.RevisionList.Add(last);
                    }
                }
            }
            return document;
        }

        /// <summary>A paragraph as the line chunker cut it, with its mark back, except the last
        /// piece, which is what follows the last mark.</summary>
        private static string Paragraph(IReadOnlyList<string> pieces, int index)
        {
            return index < pieces.Count - 1 ? pieces[index] + "\r" : pieces[index];
        }
    }
}
