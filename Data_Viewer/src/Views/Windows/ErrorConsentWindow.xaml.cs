using CommonWPF.Behaviours;
using CommonWPF.Views.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Explains what the automatic error report sends, behind "More info" of the consent question.
    /// </summary>
    public partial class ErrorConsentWindow : ChromeWindow
    {
        public ErrorConsentWindow()
        {
            InitializeComponent();
            ChromeSizeToContent.SetChromeSizeToContent(this, true);
        }
    }
}
