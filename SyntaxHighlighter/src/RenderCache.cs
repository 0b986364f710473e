using System.Windows;
using System.Windows.Media;

namespace SyntaxHighlighter
{
	/// <summary>
	/// What the last render pass of a SyntaxTextBox worked out: the visible line range, its text,
	/// the coloured text drawn for it and where it was drawn.
	/// </summary>
	internal class RenderCache
	{
		public int FirstVisibleLineIndex { get; set; }
		public int LastVisibleLineIndex { get; set; }
		public string VisibleText { get; set; }
		public FormattedText Text { get; set; }
		public Point Location { get; set; }
	}
}
