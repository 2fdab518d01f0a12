using QuaroVio.Services;
using QuaroVio.Helpers;

namespace QuaroVio
{
    public partial class App : Application
    {
        private readonly IBackgroundTask _backgroundTask;
        private CancellationTokenSource _cts;

        public App(IBackgroundTask backgroundTask)
        {
            InitializeComponent();
            _backgroundTask = backgroundTask ?? throw new ArgumentNullException(nameof(backgroundTask));
            // Built after InitializeComponent so the merged colours, styles and default Button
            // style already exist when the shell's pages resolve them.
            MainPage = new AppShell();
        }

        protected override async void OnStart()
        {
            // Set the application state to Foreground when the app starts.
            AppStateHelper.SetAppInForeground(true);

            // Start the background task manager if it's not already running.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                // A cancelled token source cannot be reset, so a fresh one is made on first start
                // or after cancellation.
                _cts = new CancellationTokenSource();
                // OnStart hands control back to the platform at the first incomplete await, so
                // startup is not held until the task finishes.
                await _backgroundTask.StartAsync(_cts.Token);
            }
        }

        protected override async void OnSleep()
        {
            base.OnSleep();
            // When the app goes into the background, set the application state to Background.
            AppStateHelper.SetAppInForeground(false);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // When the app is resumed, set the application state back to Foreground.
            AppStateHelper.SetAppInForeground(true);

            // Start the background task manager if it's not already running.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                // Not awaited, so OnResume returns at once and any exception from the task is not
                // observed here.
                _ = _backgroundTask.StartAsync(_cts.Token); // Use _ for fire and forget
            }
        }
    }
}
