using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CommonWPF.Converters
{
    /// <summary>
    /// Turns an image path (a pack URI as ImageProvider.GetAbsoluteUrl gives it, or an
    /// application-relative one such as "/Assembly;component/x.png") into a new 16x16 Image
    /// element, as a menu item's Icon needs one element per item. Null or empty gives null.
    /// </summary>
    public class StringToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            return new Image() { Source = ImageProvider.LoadImage(path), Width = 16, Height = 16 };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
