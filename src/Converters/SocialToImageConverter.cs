using System.Globalization;

namespace QuaroVio.Converters
{
    /// <summary>
    /// Turns a social network's Nome into its icon file, e.g. "Facebook" into "facebook.svg".
    /// </summary>
    public class SocialToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nome = value as string;
            return string.IsNullOrEmpty(nome) ? null : nome.Trim().ToLowerInvariant() + ".svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
