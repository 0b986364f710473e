// Stands in for AvalonEdit's ICSharpCode.AvalonEdit.Highlighting: IHighlightingDefinition and
// HighlightingManager.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// A syntax highlighting definition.
    /// </summary>
    public interface IHighlightingDefinition
    {
    }

    /// <summary>
    /// The highlighting definitions known to the program.
    /// </summary>
    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}
