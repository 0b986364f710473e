using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonWPF
{
    /// <summary>
    /// Pack URIs and images of resources compiled into an assembly of the application.
    /// </summary>
    public static class ImageProvider
    {
        private const string ApplicationPack = "pack://application:,,,";

        /// <summary>
        /// The pack URI of a resource: ("Resources/a.png", "Data_Viewer") and ("/Resources/a.png",
        /// "Data_Viewer") both give "pack://application:,,,/Data_Viewer;component/Resources/a.png".
        /// </summary>
        public static string GetAbsoluteUrl(string path, string assemblyName)
        {
            return string.Format("{0}/{1};component/{2}", ApplicationPack, assemblyName, path.TrimStart('/'));
        }

        /// <summary>
        /// Loads the resource at once into a frozen image, usable from any thread. Every caller
        /// passes false as the third argument, which changes nothing.
        /// </summary>
        public static ImageSource GetImage(string path, string assemblyName, bool ignoreImageCache)
        {
            return LoadImage(GetAbsoluteUrl(path, assemblyName));
        }

        /// <summary>
        /// Loads an image from an absolute URI or from a path relative to the application pack
        /// ("/Data_Viewer;component/Resources/a.png").
        /// </summary>
        internal static ImageSource LoadImage(string path)
        {
            Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);

            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(ApplicationPack + "/" + path.TrimStart('/'));
            }

            BitmapImage image = new BitmapImage();

            image.BeginInit();
            image.UriSource = uri;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();

            return image;
        }
    }
}
