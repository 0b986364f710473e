/*
 * Turns loosely typed values into strings, numbers, GUIDs, flags and dates, tests whether a file
 * opens, replaces substrings under a chosen comparison and reads the tail of a text file. The
 * conversions parse the value's ToString text, giving a fixed result for null and the TryParse
 * default for text that does not parse. ReadEndLines reads a temporary copy of the file and
 * deletes the copy afterwards.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics.Tracing;

namespace SAS
{
	class CsTools
	{
		#region Conversion

		public static string ObjectToString(object o)
		{
			if (o == null)
			{
				return null;
			}
			return o.ToString();
		}

		/// <summary>
		/// Null gives long.MinValue, but text that does not parse gives 0, so the two cases stay
		/// apart; for example "12a" returns 0.
		/// </summary>
		public static long ObjectToLong(object o)
		{
			if (o == null)
			{
				return long.MinValue;
			}
			long l;
			long.TryParse(o.ToString(), out l);
			return l;
		}

		public static Guid ObjectToGuid(object o)
		{
			if (o == null)
			{
				return Guid.Empty;
			}
			Guid d;
			Guid.TryParse(o.ToString(), out d);
			return d;
		}

		public static int ObjectToInt(object o)
		{
			if (o == null)
			{
				return int.MinValue;
			}
			int l;
			int.TryParse(o.ToString(), out l);
			return l;
		}

		public static bool ObjectToBool(object o)
		{
			if (o == null)
			{
				return false;
			}
			Boolean l;
			Boolean.TryParse(o.ToString(), out l);
			return l;
		}

		/// <summary>
		/// Null and unparsable text both give DateTime.MinValue, since TryParse leaves that value
		/// on failure; parsing follows the current culture.
		/// </summary>
		public static DateTime ObjectToDateTime(object o)
		{
			if (o == null)
			{
				return DateTime.MinValue;
			}
			DateTime l;
			DateTime.TryParse(o.ToString(), out l);
			return l;
		}
		#endregion Conversion

		#region File

		/// <summary>
		/// Any failure to open with FileMode.Open reports true, so a missing file or denied access
		/// counts as in use, not only a file held by another process.
		/// </summary>
		public static bool FileIsUsed(string filepath)
		{
			try
			{
				using (FileStream fs = new FileStream(filepath, FileMode.Open))
				{
					return false;
				}
			} catch
			{
				return true;
			}
		}

		#endregion File

		#region String functions

		public static string ReplaceStringIgnoreCase(string str, string oldValue, string newValue)
		{
			return ReplaceString(str, oldValue, newValue, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Search for a string using the given comparison and replace all occurrences by a new string 
		/// </summary>
		public static string ReplaceString(string str, string oldValue,
									string newValue, StringComparison comparison)
		{
			StringBuilder sb = new StringBuilder();

			int previousIndex = 0;
			// Matches are found left to right without overlap, because the search resumes just
			// past each match. For example, replacing "a" with "b" in "aAa" while ignoring case
			// gives "bbb".
			int index = str.IndexOf(oldValue, comparison);
			while (index != -1)
			{
				sb.Append(str.Substring(previousIndex, index - previousIndex));
				sb.Append(newValue);
				index += oldValue.Length;

				previousIndex = index;
				index = str.IndexOf(oldValue, index, comparison);
			}
			sb.Append(str.Substring(previousIndex));

			return sb.ToString();
		}
		#endregion String functions

		#region Read text	

		/// <summary>
		/// Read the end lines of a file that uses '\n' as end line separator
		/// </summary>
		public static string ReadEndLines(string path, long numberOfTokens, Encoding encoding, string tokenSeparator)
		{
			if (File.Exists(path) == false)
			{
				return null;
			}

			int i = 0;
			// Takes the first free name among tempfile.txt, tempfile1.txt, tempfile2.txt and so on
			// in the temp folder.
			string tempfilepath = Path.Combine(Path.GetTempPath(), "tempfile.txt");
			while (File.Exists(tempfilepath))
			{
				i++;
				tempfilepath = Path.Combine(Path.GetTempPath(), "tempfile" + i.ToString() + ".txt");
			}
			File.Copy(path, tempfilepath);

			int sizeOfEnd = encoding.GetByteCount("\n");
			byte[] buffer = encoding.GetBytes(tokenSeparator);

			try
			{
				using (FileStream fs = new FileStream(tempfilepath, FileMode.Open))
				{
					long tokenCount = 0;
					long offset = fs.Length;

					// Steps backwards one separator width at a time and never tests the file's
					// first byte. Each read leaves the position just past the separator, so the
					// bytes after the numberOfTokens-th separator from the end are returned. For
					// "a\nb\nc" in UTF-8 with 2 tokens, separators are found at offsets 3 and 1,
					// and "b\nc" comes back.
					for (long position = sizeOfEnd; position < offset; position += sizeOfEnd)
					{
						fs.Seek(-position, SeekOrigin.End);
						fs.Read(buffer, 0, buffer.Length);

						if (encoding.GetString(buffer) == tokenSeparator)
						{
							tokenCount++;
							if (tokenCount == numberOfTokens)
							{
								byte[] returnBuffer = new byte[fs.Length - fs.Position];
								fs.Read(returnBuffer, 0, returnBuffer.Length);
								return encoding.GetString(returnBuffer);
							}
						}
					}

					// didn't encounter "numberOfTokens" tokens,
					// so return everything in the file...
					fs.Seek(0, SeekOrigin.Begin);
					buffer = new byte[fs.Length];
					fs.Read(buffer, 0, buffer.Length);
				}
			} finally
			{
				File.Delete(tempfilepath);
			}
			return encoding.GetString(buffer);
		}
		
		#endregion Read text

	}
}
