using System.Globalization;

namespace QuaroVio.Converters
{
    /// <summary>
    /// Cuts a text to the number of characters given as ConverterParameter, ending it with "..."
    /// when something was cut.
    /// </summary>
    public class MaxCaratteriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var testo = value as string;
            if (testo == null || !int.TryParse(parameter?.ToString(), out var max) || testo.Length <= max)
                return testo;
            return testo.Substring(0, max).TrimEnd() + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
