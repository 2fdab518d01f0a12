/*
 * Looks up localized strings, taking the culture from the saved language preference instead of the
 * thread culture.
 */
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;

namespace QuaroVio.Resources
{
    // Leave the name of the class unchanged
    public static class LocalizationResourceManager
    {
        static readonly ResourceManager _resourceManager;

        static LocalizationResourceManager()
        {
            // Resources are found under the Strings type's full name in this assembly.
            _resourceManager = new ResourceManager(
                typeof(Strings).FullName,
                typeof(LocalizationResourceManager).Assembly);
        }

        public static string GetString(string key)
        {
            // Read on each call, so a changed preference applies at once; defaults to Italian.
            var culture = new CultureInfo(Microsoft.Maui.Storage.Preferences.Get("AppLanguage", "it")); // your current language
            return _resourceManager.GetString(key, culture);
        }

        public static void SetCulture(CultureInfo culture)
        {
            // Affects only the calling thread; GetString does not use it.
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

    }
}
