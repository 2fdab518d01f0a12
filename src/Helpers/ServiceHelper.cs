namespace QuaroVio.Helpers
{
    /// <summary>
    /// Resolves a service registered in MauiProgram from the running app's own services.
    /// </summary>
    public static class ServiceHelper
    {
        public static T GetService<T>() => IPlatformApplication.Current.Services.GetService<T>();
    }
}
