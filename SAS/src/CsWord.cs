/*
 * Starts Word, opens a file read-only and counts the pages whose text is blank, reporting the
 * count through nbemptypages. The return value signals failure, not blank pages: true means
 * something went wrong and message explains it, while false means the count finished. Each failure
 * path that started Word also quits it, closing the document first when one was opened.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.IO;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;

namespace SAS
{
	public static class CsWord
	{
		/// <summary>
		/// Open a Word document and count its empty pages
		/// </summary>
		public static bool OutputContainsWhitePages(string filepath, out int nbemptypages, out string message)
		{
			// Stays -1 when the method fails before counting; a failure during counting leaves a
			// partial count.
			nbemptypages = -1;
			message = string.Empty;

			Word.Application wordApplication = null;
			Word.Document document = null;
			Range start;
			Range end;
			int totPages;			// number of pages
			try
			{
				try
				{
					if (!File.Exists(filepath))
					{
						message = string.Format("File '{0}' doesn't exist.", filepath);
						return true;
					}

					try
					{
						wordApplication = new Word.Application();
					} catch (Exception )
					{ }
					// Errors from creating the application are swallowed above, so a null
					// application is the only sign that Word could not start.
					if (wordApplication == null)
					{
						message = string.Format("An error occurred when opening Word application.", filepath);
						return true;
					}
					try
					{
						Documents wordDocuments = wordApplication.Documents;
						object fileName = filepath;
						object confirmConversions = false;
						object readOnly = true;
						object addToRecentFiles = false;
						object missing = Missing.Value;
						document = wordDocuments.OpenNoRepairDialog(ref fileName, ref confirmConversions,
							ref readOnly, ref addToRecentFiles, ref missing, ref missing, ref missing, ref missing, ref missing,
							ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
						try
						{
							// A failure to turn off Reading Layout is ignored, so counting still
							// goes ahead.
							document.ActiveWindow.View.ReadingLayout = false;
						} catch  (Exception )
						{}
					} catch (Exception ex)
					{
						message = string.Format("An error occurred when opening document '{0}' with Word: {1}", filepath, ex.Message);
					}
					if (document == null)
					{
						if (string.IsNullOrEmpty(message))
						{
							message = string.Format("An error occurred when opening document '{0}' with Word.", filepath);
						}				
						// Word is already running at this point, so it is quit before returning.
						wordApplication.Quit(false, Missing.Value, Missing.Value);
						return true;
					}

					nbemptypages = 0;
					totPages = document.ComputeStatistics(WdStatistic.wdStatisticPages, false);
					for (int currentPage = 1; currentPage <= totPages; currentPage++)
					{
						// Each range runs from a page's start to the next page's start, or to the
						// document's end on the final page. IsNullOrWhiteSpace treats '\r' and '\f' as
						// blank, so a page with only paragraph marks or a break counts as empty.
						start = wordApplication.Selection.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToFirst, currentPage);
						if (currentPage < totPages)
						{
							end = start.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToNext, 1);
						} else
						{
							end = document.Content;
						}
						// Moves the start of end back to start. For page 2 of 3, the range then
						// runs from the start of page 2 up to the start of page 3.
						end.SetRange(start.Start, end.End);

						if (string.IsNullOrWhiteSpace(end.Text))
						{
							nbemptypages = nbemptypages + 1;
						}
					}
				} catch (Exception)
				{
					if (string.IsNullOrEmpty(message))
					{
						message = string.Format("An error occurred when opening document '{0}' with Word.", filepath);
					}
					if (document != null)
					{
						document.Close();
					}
					if (wordApplication != null)
					{
						wordApplication.Quit(false, Missing.Value, Missing.Value);
					}
					return true;
				}

				// Exceptions from closing or quitting fall to the outer catch, which reports
				// failure.
				document.Close();
				wordApplication.Quit(false, Missing.Value, Missing.Value);
			} catch (Exception)
			{
				if (string.IsNullOrEmpty(message))
				{
					message = string.Format("An error occurred when opening document '{0}' with Word.", filepath);
				}
				return true;
			}
			return false;
		}
	}
}
