using System.Globalization;

namespace QuaroVio.Converters
{
    /// <summary>
    /// True for a media Tipo that RepertorioMultimedialeControl has no template for, that is
    /// anything but image, audio and video.
    /// </summary>
    public class RepertorioMultimedialeUnsopportedTypeConverter : IValueConverter
    {
        private static readonly string[] TipiSupportati = { "image", "audio", "video" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !TipiSupportati.Contains(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
