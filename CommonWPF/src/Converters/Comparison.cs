using System;
using System.Globalization;
using System.Windows.Data;

namespace CommonWPF.Converters
{
    /// <summary>
    /// The comparisons a Comparison converter makes.
    /// </summary>
    public enum ComparisonOperation
    {
        Equals
    }

    /// <summary>
    /// Compares the bound value with Value and gives the result as a bool.
    /// </summary>
    public class Comparison : IValueConverter
    {
        public ComparisonOperation Mode { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Equals is the only operation there is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
