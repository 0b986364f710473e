using CommonWPF.Views.Windows;
using System.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// A licence text to accept before a download.
    /// </summary>
    public partial class TermsOfService : ChromeWindow
    {
        public TermsOfService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the text modally; true only when Accept is pressed, false on Decline or close.
        /// </summary>
        public static bool Show(string title, string text)
        {
            TermsOfService window = new TermsOfService();
            window.Title = title;
            window.LicenseText.Text = text;

            return window.ShowDialog() == true;
        }

        private void Accept(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
