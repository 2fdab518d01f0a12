using System.Globalization;

namespace QuaroVio.Converters
{
    /// <summary>
    /// The opposite of NullOrEmptyToBoolConverter: true when the value is null or empty.
    /// </summary>
    public class NullOrEmptyToBoolInvertedConverter : IValueConverter
    {
        private readonly NullOrEmptyToBoolConverter _converter = new();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)_converter.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
