/*
 * Wraps KryptonMessageBox so that every dialog shows the caption "SAS", with a fixed button set
 * and icon for each kind of message.
 */
using ComponentFactory.Krypton.Toolkit;

namespace SAS
{
	public static class Message
	{
		public static void InfoMessage(string text)
		{
			KryptonMessageBox.Show(text, "SAS", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
		}
		public static void WarningMessage(string text)
		{
			KryptonMessageBox.Show(text, "SAS", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}
		/// <summary>
		/// Returns the button the user pressed, so callers can branch on Yes or No.
		/// </summary>
		public static System.Windows.Forms.DialogResult AskYesNo(string text)
		{
			return KryptonMessageBox.Show(text, "SAS", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
		}
	}
}
