/*
 * Runs a singleton loop that, every 30 seconds, reads the device position, raises LocationUpdated,
 * asks the API's markers endpoint for points within 30 meters, and schedules a local notification
 * for at most one point it has not yet announced. When location permission, the location itself or
 * notification permission is missing and the app is in the foreground, it pushes a warning modal
 * page and records that in _isModalPageOpen. Later cycles pop that page once its cause is
 * resolved. _currentLocation is one shared instance, updated in place by the loop and read by
 * GetCurrentLocation and CalcolaDistanza. StopAsync only has an effect after StartAsync has
 * created the linked cancellation source.
 */
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using QuaroVio.Models;
using System.Text.Json;
using System.Web;
using QuaroVio.Resources;
using QuaroVio.Helpers;

namespace QuaroVio.Services
{
    public class GeolocationBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// A mutable holder. The loop overwrites the same instance, so a LocationUpdated subscriber
        /// or a GetCurrentLocation caller that keeps the reference sees later coordinates too.
        /// </summary>
        public class LocalizationResult
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        public event EventHandler<LocalizationResult>? LocationUpdated;
        /// <summary>
        /// Starts as 0,0 rather than null, and CalcolaDistanza treats a zero coordinate as having
        /// no position yet.
        /// </summary>
        private LocalizationResult? _currentLocation = new LocalizationResult() { };

        private const double CheckIntervalSeconds = 30d;
        /// <summary>
        /// Sent to the markers query as the integer distance parameter, so the search radius is 30.
        /// </summary>
        private const double DistanceThresholdMeters = 30d;

        /// <summary>
        /// Created on the first read of Instance and returned on every read after that.
        /// </summary>
        private static GeolocationBackgroundTask? _instance;
        /// <summary>
        /// Assigned inside StartAsync and linked to the caller's token, so either StopAsync or the
        /// caller's cancellation ends the loop.
        /// </summary>
        private CancellationTokenSource? _cts;

        /// <summary>
        /// Keys are "lat,lon" strings of points already notified. Nothing removes them, so each
        /// position is announced at most once for the life of the instance, and two points at
        /// identical coordinates share one key.
        /// </summary>
        private readonly HashSet<string> _notifiedPoints = new();
        /// <summary>
        /// Set true only after this class pushes a warning page, and it blocks pushing another. It
        /// is cleared when the class pops the page or when the page is no longer on the modal
        /// stack.
        /// </summary>
        private bool _isModalPageOpen = false;

        public static GeolocationBackgroundTask Instance => _instance ??= new GeolocationBackgroundTask();

        /// <summary>
        /// Never returns null. Before the first successful fix it returns the 0,0 instance.
        /// </summary>
        public LocalizationResult GetCurrentLocation()
        {
            if (_currentLocation == null)
            {
                _currentLocation = new LocalizationResult();
            }
            return _currentLocation;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The loop runs on a pool thread, and StartAsync completes only when the loop
                // ends, through cancellation or an exception that escapes
                // CheckLocationAndPoiAsync.
                await Task.Run(async () =>
                {
                    _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                    while (!_cts.Token.IsCancellationRequested)
                    {
                        await CheckLocationAndPoiAsync();
                        // Cancelling during this wait throws OperationCanceledException, which the
                        // first catch handles, so a stop takes effect without waiting out the 30
                        // seconds.
                        await Task.Delay(TimeSpan.FromSeconds(CheckIntervalSeconds), _cts.Token);
                    }
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("GeolocationBackgroundTask è stato cancellato.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore durante l'esecuzione in background di GeolocationBackgroundTask: {ex.Message}");
            }
        }

        public Task StopAsync()
        {
            // Does nothing if StartAsync has not yet created the source.
            _cts?.Cancel();
            return Task.CompletedTask;
        }

        public async Task<PermissionStatus> RequestLocationPermissionsAsync()
        {
            // The user is prompted only when the permission is not already granted, and on the
            // main thread, the only one a permission request may run on.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<Permissions.LocationWhenInUse>);
            }
            return status;
        }

        /// <summary>
        /// Uses Best accuracy with a 10 second timeout. On a null result or an exception it returns
        /// the previous coordinates unchanged.
        /// </summary>
        private async Task<LocalizationResult> UpdateCurrentLocationAsync()
        {
            if (_currentLocation == null)
            {
                _currentLocation = new LocalizationResult();
            }

            try
            {
                var request = new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Best,
                    Timeout = TimeSpan.FromSeconds(10)
                };
                var position = await Geolocation.Default.GetLocationAsync(request);

                if (position != null)
                {
                    _currentLocation.Latitude = position.Latitude;
                    _currentLocation.Longitude = position.Longitude;
                }

                return _currentLocation;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore nell'ottenere la posizione: {ex.Message}");
                return _currentLocation;
            }
        }

        /// <summary>
        /// One cycle. It snapshots the modal stack, checks location permission, gets a position,
        /// publishes it, queries nearby points and notifies at most one. Each failure path either
        /// shows a warning page or logs.
        /// </summary>
        private async Task CheckLocationAndPoiAsync()
        {
            bool isNoGPSOpenLocally = false;
            bool isNoNotificheOpenLocally = false;

            // Navigation is UI state, so the modal stack is read on the main thread and copied
            // into locals for the rest of the cycle.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // `Application.Current.MainPage.Navigation.ModalStack`
                var modals = Application.Current?.MainPage?.Navigation?.ModalStack;
                if (modals != null)
                {
                    isNoGPSOpenLocally = modals.Any(p => p is Pages.NoGPSPage);
                    isNoNotificheOpenLocally = modals.Any(p => p is Pages.NoNotifichePage);
                }
            });
            // A warning page closed by the user is no longer open, so the next failure may show
            // one again.
            _isModalPageOpen &= isNoGPSOpenLocally || isNoNotificheOpenLocally;

            // A warning page pushed by this task stays while its cause stays: the cycle goes on, so
            // that the page is closed below once the permission has come back.
            try
            {
                var status = await RequestLocationPermissionsAsync();
                if (status == PermissionStatus.Granted)
                {
                    // Pops only when this class pushed the page and a NoGPSPage is still on the
                    // stack, so the flag and the stack agree before the pop.
                    if (_isModalPageOpen && isNoGPSOpenLocally)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            _isModalPageOpen = false;
                        });
                    }

                    var request = new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Medium,
                        Timeout = TimeSpan.FromSeconds(10)
                    };
                    // A null result with permission granted means no fix within 10 seconds, which
                    // goes to the NoGPSPage branch below.
                    var location = await Geolocation.Default.GetLocationAsync(request);

                    if (location != null)
                    {
                        // Aggiorna la posizione corrente
                        if (_currentLocation == null)
                        {
                            _currentLocation = new LocalizationResult();
                        }

                        _currentLocation.Latitude = location.Latitude;
                        _currentLocation.Longitude = location.Longitude;

                        // Notifica che la posizione è stata aggiornata
                        LocationUpdated?.Invoke(this, _currentLocation);

                        // Query per punti di interesse vicini
                        var apiService = ApiService.Instance;
                        // ToString follows the current culture, so the comma replacement turns a
                        // value such as 45,4642 into 45.4642 for the query. The threshold is cast
                        // to the integer 30.
                        var query = $"{apiService.GetApiUrl("markers")}&lat={location.Latitude.ToString().Replace(",", ".")}&lon={location.Longitude.ToString().Replace(",", ".")}&distance={(int)DistanceThresholdMeters}";
                        using var response = await apiService.GetAsync(query);
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonResponse = await response.Content.ReadAsStringAsync();
                            // A malformed body throws here and reaches the general catch, which
                            // can show an alert.
                            var mapPoints = JsonSerializer.Deserialize<MapMarkerApi>(jsonResponse);
                            if (mapPoints != null && mapPoints.Items?.Count > 0)
                            {
                                foreach (var point in mapPoints.Items)
                                {
                                    var key = $"{point.Lat},{point.Lon}";
                                    // Points already announced are skipped, so the first
                                    // unannounced one in the list is the one handled.
                                    if (!_notifiedPoints.Contains(key))
                                    {
                                        var id = point.ID.ToString();

                                        // Notification permission is checked only when there is a
                                        // new point to announce, not on every cycle.
                                        var permissionGranted = await RequestPermissionLocalNotificationsAsync();

                                        // Closes the notification warning once permission has come
                                        // back. This only happens on a cycle that found a new
                                        // point.
                                        if (permissionGranted && _isModalPageOpen && isNoNotificheOpenLocally)
                                        {
                                            await MainThread.InvokeOnMainThreadAsync(async () =>
                                            {
                                                await Application.Current.MainPage.Navigation.PopModalAsync();
                                                _isModalPageOpen = false;
                                            });
                                        }

                                        if (permissionGranted)
                                        {
                                            SendNotification(LocalizationResourceManager.GetString("PuntoInteresseVicino"), LocalizationResourceManager.GetString("PuntoInteresseVicinoTesto"), id);
                                            // The key is recorded only when permission was
                                            // granted, so a denied point is tried again on the
                                            // next cycle. SendNotification catches its own errors,
                                            // so a failed show still marks the point as done.
                                            _notifiedPoints.Add(key);
                                        }
                                        else
                                        {
                                            if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                                            {
                                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoNotifichePage());
                                                    _isModalPageOpen = true;
                                                });
                                            }
                                        }

                                        // One point per cycle: with items A (notified), B and C, B
                                        // is handled now and C on a later cycle, 30 seconds on.
                                        break; // Invia solo una notifica per controllo, considera il primo della lista
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No location available
                        if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoGPSPage());
                                _isModalPageOpen = true;
                            });
                        }
                    }
                }
                else
                {
                    // No permission
                    if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoGPSPage());
                            _isModalPageOpen = true;
                        });
                    }
                }
            }
            catch (FeatureNotEnabledException)
            {
                // Location not active
                if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoGPSPage());
                        _isModalPageOpen = true;
                    });
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Only logged. The loop keeps running and repeats this every interval.
                Console.WriteLine("Geolocalizzazione non supportata sul dispositivo.");
            }
            catch (PermissionException)
            {
                // No permission
                if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoGPSPage());
                        _isModalPageOpen = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // A "Connection failure" message gets no alert. The alert does not set
                // _isModalPageOpen, so it can appear again on every cycle while the error
                // persists.
                if (AppStateHelper.IsAppInForeground() && ex.Message != "Connection failure" && !_isModalPageOpen)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(LocalizationResourceManager.GetString("Errore"), LocalizationResourceManager.GetString("ErroreGenericoPosizione") + ex.Message, "OK");
                    });
                }

                Console.WriteLine($"Errore in CheckLocationAndPoiAsync: {ex.Message}");
            }
        }

        /// <summary>
        /// Every notification uses id 1001 and is scheduled two seconds after the local time of the
        /// call. ReturningData carries the point id as a string.
        /// </summary>
        private void SendNotification(string title, string message, string ID)
        {
            var request = new NotificationRequest
            {
                NotificationId = 1001,
                Title = title,
                Description = message,
                ReturningData = ID,
                Android = new Plugin.LocalNotification.AndroidOption.AndroidOptions
                {
                    AutoCancel = true,
                    IconSmallName = new Plugin.LocalNotification.AndroidOption.AndroidIcon
                    {
                        ResourceName = "ic_stat_notify", // Usa il nome della risorsa senza il prefisso R.drawable e senza estensione
                    }
                },
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = DateTime.Now.AddSeconds(2)
                }
            };

            try
            {
                LocalNotificationCenter.Current.Show(request);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore nell'invio della notifica: {ex.Message}");

                if (AppStateHelper.IsAppInForeground() && !_isModalPageOpen)
                {
                    // The method is synchronous, so the push is queued on the main thread without
                    // waiting, and the flag is set only once that push has finished.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Pages.NoNotifichePage());
                        _isModalPageOpen = true;
                    });
                }
            }
        }

        /// <summary>
        /// The plugin request runs on the main thread, and the result comes back through a captured
        /// local. Any exception gives false.
        /// </summary>
        public async Task<bool> RequestPermissionLocalNotificationsAsync()
        {
            try
            {
                var permissionGranted = false;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    permissionGranted = await LocalNotificationCenter.Current.RequestNotificationPermission();
                    Console.WriteLine("Permesso per notifiche: " + (permissionGranted ? "concesso" : "non concesso") + ".");
                });
                return permissionGranted;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore durante la richiesta del permesso notifiche: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the distance from the current position to the given point as text, or "" when
        /// either current coordinate is 0. That happens before the first fix, and also exactly on
        /// the equator or the prime meridian.
        /// </summary>
        public string CalcolaDistanza(double lat, double lon)
        {
            double? distanza = null;
            string unitaMisura = "";

            if (_currentLocation?.Latitude != 0 && _currentLocation?.Longitude != 0)
            {
                var point1 = new Location(lat, lon);
                var point2 = new Location(_currentLocation.Latitude, _currentLocation.Longitude);

                double chilometri = Location.CalculateDistance(point1, point2, DistanceUnits.Kilometers);
                double metri = chilometri * 1000;

                // Exactly 1000 m stays in meters, as "1000 mt". 2340 m becomes 2.34 km and prints
                // as "2.3 Km", with the decimal separator taken from the current culture.
                if(metri>1000)
                {
                    distanza = chilometri;
                    unitaMisura = $"{distanza:F1} Km";
                }
                else
                {
                    distanza = metri;
                    // 0.4567 km gives 456.7 m, which prints as "457 mt".
                    unitaMisura = $"{distanza:F0} mt";
                }
            }

            return unitaMisura;
        }
    }
}
