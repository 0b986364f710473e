/*
 * Picks one of two fixed values of type T from a bound bool, so one bool can drive a brush,
 * visibility or text in a binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CommonWPF.Converters
{
    /// <summary>
    /// Turns true into TrueValue and anything else into FalseValue.
    /// </summary>
    public class BoolConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public BoolConverter(T trueValue, T falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // False, null and any value that is not a bool all fall to FalseValue; a null bool?
            // gives FalseValue.
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Use this converter in one-way bindings only.
            throw new NotSupportedException();
        }
    }
}
