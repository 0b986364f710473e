using CommonWPF.Views.Windows;
using System.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// A window used to inform the user about the imported format contents.
    /// </summary>
    public partial class Sas7bcatConversionInfo : ChromeWindow
    {
        /// <summary>
        /// A dependency property representing the directory containing the format files.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(Sas7bcatConversionInfo), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the format file directory.
        /// </summary>
        public string Path { get { return (string)GetValue(PathProperty); } set { SetValue(PathProperty, value); } }

        /// <summary>
        /// Init.
        /// </summary>
        public Sas7bcatConversionInfo(string Path)
        {
            // Set properties
            base.Owner = Application.Current.MainWindow;
            // Path is set before InitializeComponent, so bindings see it when the interface is
            // built.
            this.Path = Path;
            this.Width = 524;

            // Interface initialization
            this.InitializeComponent();

            // Event subscriptions
            this.Closed += Sas7bcatConversionInfo_Closed;
        }

        /// <summary>
        /// The import runs whenever the window closes, however it is closed. A null result means
        /// nothing was imported, and no notification is shown.
        /// </summary>
        private void Sas7bcatConversionInfo_Closed(object sender, System.EventArgs e)
        {
            // Import formats
            DataModel.Data.DataFiles.DataFile F = ViewModels.Core.CoreVM.Instance.ImportFormatFile(new System.IO.DirectoryInfo(Path), new string[] { ".sas7bdat" });

            // Notify
            if (F != null)
                ViewModels.Windows.MainWindowVM.Instance.ShowNotification(new Notifications.Notification("Format file " + F.Location + " has been imported"));
        }
    }
}
