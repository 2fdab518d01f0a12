/*
 * Declares a contract for a cancellable background task that reports location results both by
 * raising an event and by returning one on request.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace QuaroVio.Services
{
    public interface IBackgroundTask
    {
        Task StartAsync(CancellationToken cancellationToken);
        Task StopAsync();
        string CalcolaDistanza(double lat, double lon);
        /// <summary>
        /// The payload type is nested in GeolocationBackgroundTask, so this interface depends on
        /// that class.
        /// </summary>
        event EventHandler<GeolocationBackgroundTask.LocalizationResult> LocationUpdated;
        GeolocationBackgroundTask.LocalizationResult GetCurrentLocation();
    }
}
