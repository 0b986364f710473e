using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TextTokenizer;
using CommonWPF.Extensions;

namespace SyntaxHighlighter
{
	/// <summary>
	/// Interaction logic for SyntaxTextBox.xaml
	/// </summary>
	public partial class SyntaxTextBox : TextBox
	{
	}
}
