// Stands in for AvalonEdit's ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader: reads an XSHD
// file's SyntaxDefinition element.
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>
    /// Loads highlighting definitions from XSHD.
    /// </summary>
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition")
                throw new XmlException("An XSHD file starts with a SyntaxDefinition element, not " + reader.LocalName + ".");
            return new XshdDefinition();
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
        }
    }
}
