using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonWPF.Extensions
{
    /// <summary>
    /// Conversions of plain data (image bytes, ARGB values) into WPF types.
    /// </summary>
    public static class ConversionExtensions
    {
        /// <summary>
        /// Decodes encoded image bytes (PNG, JPEG, ...) into a frozen image; null or no bytes give
        /// null.
        /// </summary>
        public static BitmapSource ToBitmapSource(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var image = new BitmapImage();

            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();

            return image;
        }

        /// <summary>
        /// An ARGB value, alpha in the highest byte: 0xFF336699 gives A=255, R=0x33, G=0x66, B=0x99.
        /// </summary>
        public static Color ToColor(this int argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
