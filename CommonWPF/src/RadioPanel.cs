using System.Windows.Controls;

namespace CommonWPF.Views
{
    /// <summary>
    /// A panel of radio buttons. Radio buttons without a GroupName are grouped by their parent, so
    /// exactly one of the panel's buttons is checked at a time.
    /// </summary>
    public class RadioPanel : StackPanel
    {
    }
}
