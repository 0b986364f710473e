/*
 * Converts a dataset file into a Word table through the Open XML SDK, without starting Word. The
 * instance method deletes any existing output, loads the data as a DataTable through
 * CsSAS.SASDataset and passes it to SaveDataTableToWord. That method builds a landscape document
 * holding one bordered table in a small monospaced style. Every cell's text first passes through
 * RemoveInvalidXMLChars. The overload without a message parameter runs the same steps and shows
 * any failure in a message box.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SAS
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets an instance be called across application domains
	/// through a proxy.
	/// </summary>
	[Serializable]
	public class CsWordOpenXML : MarshalByRefObject
	{
		/// <summary>
		/// Returns false with message set when the old file cannot be deleted, the data cannot be
		/// loaded or any step throws. A message from SASDataset is kept even when the table loads,
		/// so true can come back with a non-empty message.
		/// </summary>
		public bool SASDatasetToWordDoc(string datasetpath, string docpath, out string message)
		{
			try
			{
				message = string.Empty;
				if (File.Exists(docpath))
				{
					try
					{
						File.Delete(docpath);
					} catch (Exception)
					{
						message = string.Format("File '{0}' cannot be deleted.", docpath);
						return false;
					}
				}
				string mess;
				DataTable dt = CsSAS.SASDataset(datasetpath, out mess);
				if (!string.IsNullOrEmpty(mess))
				{
					message = mess;
				}
				if (dt == null)
				{
					return false;
				}
				SaveDataTableToWord(dt, docpath);

				return true;
			} catch (Exception ex)
			{
				message = ex.Message;
				return false;
			}
		}

		public void SASDatasetToWordDoc(string datasetpath, string docpath)
		{
			try
			{
				string message;
				if (!SASDatasetToWordDoc(datasetpath, docpath, out message))
				{
					System.Windows.Forms.MessageBox.Show(message);
				}
			} catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Matches lone surrogate halves, control characters other than tab, line feed and carriage
		/// return, DEL and the C1 range, and the code points U+FEFF, U+FFFE and U+FFFF.
		/// </summary>
		private static readonly Regex _invalidXMLChars = new Regex(
			@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]" +                // lone low surrogates
			@"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])" +                // lone high surrogates
			@"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
			RegexOptions.Compiled);

		/// <summary>
		/// Remove invalid XML characters.
		/// </summary>
		public static string RemoveInvalidXMLChars(string text)
		{
			if (string.IsNullOrEmpty(text)) return "";
			return _invalidXMLChars.Replace(text, "");
		}

		public static void SaveDataTableToWord(DataTable dt, string docpath, int maxcolnum = 40)
		{
			using (WordprocessingDocument document = WordprocessingDocument.Create(docpath, WordprocessingDocumentType.Document))
			{
				MainDocumentPart part = document.AddMainDocumentPart();
				part.Document = new Document();
				Body body = new Body();
				// Sizes are in twentieths of a point: 15840 by 12240 is 11 by 8.5 inches in
				// landscape, with one-inch margins and a half-inch header and footer.
				SectionProperties sectionProperties = new SectionProperties(
					new PageSize { Width = 15840, Height = 12240, Orient = PageOrientationValues.Landscape },
					new PageMargin()
					{
						Top = 1440,
						Right = (UInt32Value)1440U,
						Bottom = 1440,
						Left = (UInt32Value)1440U,
						Header = (UInt32Value)720U,
						Footer = (UInt32Value)720U,
						Gutter = (UInt32Value)0U
					},
					new Columns { Space = "720" },
					new DocGrid { LinePitch = 360 }
					);

				var styleDefinitionsPart1 = part.AddNewPart<StyleDefinitionsPart>();
				RunProperties runProperties2 = new RunProperties();
				RunFonts runFonts3 = new RunFonts() { Ascii = "Courier New" };
				runProperties2.Append(runFonts3);
				runProperties2.Append(new Bold());
				// Font size is counted in half-points, so "6" means 3 point.
				runProperties2.Append(new FontSize() { Val = "6" });
				Style style1 = new Style() { StyleId = "MyNormal" };
				style1.Append(new Name() { Val = "My Normal" });
				style1.Append(new BasedOn() { Val = "Normal" });
				style1.Append(new NextParagraphStyle() { Val = "Normal" });
				style1.Append(runProperties2);
				styleDefinitionsPart1.Styles = new Styles();
				styleDefinitionsPart1.Styles.Append(style1);
				styleDefinitionsPart1.Styles.Save();

				DocumentFormat.OpenXml.Wordprocessing.Table table = new DocumentFormat.OpenXml.Wordprocessing.Table();
				DocumentFormat.OpenXml.Wordprocessing.TableProperties tblPro = new DocumentFormat.OpenXml.Wordprocessing.TableProperties();
				TableBorders tblBorder = new TableBorders();

				tblBorder.TopBorder = new TopBorder();
				tblBorder.TopBorder.Val = new EnumValue<BorderValues>(BorderValues.Single);

				tblBorder.BottomBorder = new BottomBorder();
				tblBorder.BottomBorder.Val = new EnumValue<BorderValues>(BorderValues.Single);

				tblBorder.LeftBorder = new LeftBorder();
				tblBorder.LeftBorder.Val = new EnumValue<BorderValues>(BorderValues.Single);

				tblBorder.RightBorder = new RightBorder();
				tblBorder.RightBorder.Val = new EnumValue<BorderValues>(BorderValues.Single);

				tblBorder.InsideHorizontalBorder = new InsideHorizontalBorder();
				tblBorder.InsideHorizontalBorder.Val = BorderValues.Single;

				tblBorder.InsideVerticalBorder = new InsideVerticalBorder();
				tblBorder.InsideVerticalBorder.Val = BorderValues.Single;

				tblPro.Append(tblBorder);
				table.Append(tblPro);

				// Index -1 stands for the header row here and for the row-number column in the
				// inner loop. The top-left cell is therefore empty, and data rows are numbered
				// from 1.
				for (int i = -1; i < dt.Rows.Count; i++)
				{
					DataRow dr = null;
					if (i >= 0)
					{
						dr = dt.Rows[i];
					}
					TableRow tr = new TableRow();

					for (int j = -1; j < dt.Columns.Count; j++)
					{
						// Long rows are split into pieces. With 100 columns and maxcolnum 40, each
						// row becomes pieces of 41, 40 and 20 cells, and the header splits the
						// same way, so the pieces line up. maxcolnum must be positive, because
						// zero makes the modulo throw.
						if (j > 0 && j % maxcolnum == 0)
						{
							table.Append(tr);
							tr = new TableRow();
						}
						string strvalue = string.Empty;
						if (j > -1 && i == -1)
						{
							strvalue = dt.Columns[j].ColumnName;
						} else if (j == -1 && i >= 0)
						{
							strvalue = (i + 1).ToString();
						} else if (dr != null && dr.ItemArray[j] != null)
						{
							// A DBNull value prints as an empty string.
							strvalue = dr.ItemArray[j].ToString();
						}

						strvalue = RemoveInvalidXMLChars(strvalue);
						Paragraph paragraph = new Paragraph();
						Run runname = new Run();
						Text textname = new Text(strvalue);
						ParagraphProperties paragraphProperties1 = new ParagraphProperties(
							new ParagraphStyleId() { Val = "MyNormal" });
						paragraph.Append(paragraphProperties1);
						runname.Append(textname);
						paragraph.Append(runname);

						TableCell tc = new TableCell(paragraph);
						TableCellProperties tblCellProp = new TableCellProperties();
						TableCellVerticalAlignment tcVerticalAlign = new TableCellVerticalAlignment() { Val = TableVerticalAlignmentValues.Center };
						tblCellProp.Append(tcVerticalAlign);
						tc.Append(tblCellProp);
						tr.Append(tc);
					}
					table.Append(tr);
				}
				body.Append(table);
				// The section properties close the body, after the table.
				body.Append(sectionProperties);
				part.Document.Append(body);
				part.Document.Save();
			}
		}
	}
}
