using QuaroVio.Services;

namespace QuaroVio
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();
            // One task for the whole app: App starts it and DettaglioItem reads its position.
            builder.Services.AddSingleton<IBackgroundTask>(GeolocationBackgroundTask.Instance);
            return builder.Build();
        }
    }
}
