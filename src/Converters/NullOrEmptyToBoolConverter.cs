using System.Collections;
using System.Globalization;

namespace QuaroVio.Converters
{
    /// <summary>
    /// True when the value holds something: not null, not an empty string and not an empty list.
    /// </summary>
    public class NullOrEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                null => false,
                string testo => !string.IsNullOrEmpty(testo),
                ICollection lista => lista.Count > 0,
                _ => true
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
