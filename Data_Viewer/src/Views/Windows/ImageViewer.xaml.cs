using CommonWPF.Views.Windows;
using System;
using System.Windows.Media.Imaging;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Shows one image of the application's resources.
    /// </summary>
    public partial class ImageViewer : ChromeWindow
    {
        public ImageViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image (a pack URI such as "/Data_Viewer;component/Resources/x.png") modally
        /// and returns when the window is closed.
        /// </summary>
        public static void Show(string title, string imageUri)
        {
            ImageViewer window = new ImageViewer();
            window.Title = title;
            window.Picture.Source = new BitmapImage(new Uri(imageUri, UriKind.RelativeOrAbsolute));

            window.ShowDialog();
        }
    }
}
