using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace CommonWPF.Converters
{
    /// <summary>
    /// Passes a value through its converters in the order they were added. WPF applies no type
    /// conversion after a custom converter, so a final value that is not of the target type is
    /// converted with the target type's TypeConverter (an int of 10 becomes a Thickness of 10).
    /// </summary>
    public class ConverterChain : IValueConverter
    {
        private readonly List<IValueConverter> _converters = new List<IValueConverter>();

        public void Add(IValueConverter converter)
        {
            _converters.Add(converter);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (IValueConverter converter in _converters)
            {
                value = converter.Convert(value, typeof(object), parameter, culture);
            }

            if (value != null && targetType != null && !targetType.IsInstanceOfType(value))
            {
                TypeConverter typeConverter = TypeDescriptor.GetConverter(targetType);

                if (typeConverter.CanConvertFrom(value.GetType()))
                {
                    return typeConverter.ConvertFrom(null, culture, value);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
