namespace QuaroVio.Helpers
{
    /// <summary>
    /// Whether the app is on screen: App sets it on start, sleep and resume, and the background
    /// task reads it before pushing a page.
    /// </summary>
    public static class AppStateHelper
    {
        private static volatile bool _isAppInForeground;

        public static void SetAppInForeground(bool isInForeground) => _isAppInForeground = isInForeground;

        public static bool IsAppInForeground() => _isAppInForeground;
    }
}
