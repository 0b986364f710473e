// Stands in for AvalonEdit's ICSharpCode.AvalonEdit.TextEditor: a plain multi-line text box whose Text
// binds. The highlighting and the line-number setting are kept, not drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A code editor: multi-line, takes Return and Tab, monospaced.
    /// </summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas, Courier New");
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The syntax highlighting of the text (kept, not drawn).
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        /// <summary>
        /// Whether line numbers are shown beside the text (kept, not drawn).
        /// </summary>
        public bool ShowLineNumbers { get; set; }
    }
}
