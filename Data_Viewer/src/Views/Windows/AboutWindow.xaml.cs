using AutoUpdaterDotNET;
using CommonWPF.Views.Windows;
using System.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Product name, version and, in the commercial build, the update form.
    /// </summary>
    public partial class AboutWindow : ChromeWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void InstallUpdate(object sender, RoutedEventArgs e)
        {
            AutoUpdater.ShowUpdateForm();
        }
    }
}
