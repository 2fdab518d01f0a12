// Stand-in for the phone's own services behind MAUI Essentials: preferences kept in memory for the
// run, the position it was given, permissions it was told, the launcher, settings, connectivity
// and the app's packaged files. Page alerts and permission checks have no setter in Essentials:
// a Harmony prefix answers them.
using System.Collections.Concurrent;
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace QuaroVio.Phone;

public sealed class Device : IPreferences, IGeolocation, ILauncher, IConnectivity, IFileSystem, IAppInfo
{
    private static Device _current;
    private readonly ConcurrentDictionary<string, object> _preferences = new();
    private readonly TextWriter _output;

    public Device(TextWriter output) => _output = output;

    public Location Position { get; set; }
    public bool LocationAllowed { get; set; } = true;

    public bool NotificationsAllowed
    {
        get => Plugin.LocalNotification.LocalNotificationCenter.Current.PermissionGranted;
        set => Plugin.LocalNotification.LocalNotificationCenter.Current.PermissionGranted = value;
    }

    /// <summary>Puts this device behind Essentials and the notification plug-in.</summary>
    public void Install()
    {
        _current = this;
        Plugin.LocalNotification.LocalNotificationCenter.Current.Output = _output;
        SetDefault(typeof(Preferences), "SetDefault", typeof(IPreferences));
        SetDefault(typeof(Geolocation), "SetDefault", typeof(IGeolocation));
        SetDefault(typeof(Launcher), "SetDefault", typeof(ILauncher));
        SetDefault(typeof(Connectivity), "SetCurrent", typeof(IConnectivity));
        SetDefault(typeof(FileSystem), "SetCurrent", typeof(IFileSystem));
        SetDefault(typeof(AppInfo), "SetCurrent", typeof(IAppInfo));
        Patches.Apply();
    }

    private void SetDefault(Type holder, string name, Type service)
    {
        holder.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, new[] { service })!
            .Invoke(null, new object[] { this });
    }

    private static string PreferenceKey(string key, string sharedName) => (sharedName ?? "") + "/" + key;

    // IPreferences
    public bool ContainsKey(string key, string sharedName = null) => _preferences.ContainsKey(PreferenceKey(key, sharedName));
    public void Remove(string key, string sharedName = null) => _preferences.TryRemove(PreferenceKey(key, sharedName), out _);
    public void Clear(string sharedName = null)
    {
        foreach (var key in _preferences.Keys.Where(k => k.StartsWith((sharedName ?? "") + "/")))
            _preferences.TryRemove(key, out _);
    }
    /// <summary>
    /// Any type of value is stored here, whereas MAUI Preferences accepts only simple types and
    /// throws NotSupportedException for others.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null) => _preferences[PreferenceKey(key, sharedName)] = value;
    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        _preferences.TryGetValue(PreferenceKey(key, sharedName), out var value) ? (T)value : defaultValue;

    // IGeolocation: the position the phone was given; none means no fix.
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);
    /// <summary>
    /// The request and the token are ignored, and the set Position, or null, comes back at once,
    /// whereas MAUI waits for a fix within the request's timeout.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Position);
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    /// <summary>
    /// Listening never starts and LocationChanged is never raised, unlike MAUI, which streams
    /// position updates.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    // ILauncher: what the phone would open is written.
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri)
    {
        _output.WriteLine($"open: {uri}");
        return Task.FromResult(true);
    }
    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        _output.WriteLine($"open: {request.File?.FullPath}");
        return Task.FromResult(true);
    }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    // IConnectivity
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    /// <summary>
    /// Access is always Internet and ConnectivityChanged never fires, unlike MAUI, which reports
    /// the device's actual network state.
    /// </summary>
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }

    // IFileSystem: the app's packaged files (src/Resources/Raw) sit beside the phone as Raw/.
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quarovio-phone", "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quarovio-phone", "data")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Raw", filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, "Raw", filename)));

    // IAppInfo
    public string PackageName => "com.quarovio.app";
    public string Name => "QuaroVio";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() => _output.WriteLine("settings: opened");
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>Harmony prefixes for what Essentials and Controls leave to the platform.</summary>
    private static class Patches
    {
        private static bool _applied;

        public static void Apply()
        {
            if (_applied) return;
            _applied = true;
            var harmony = new Harmony("quarovio.phone");
            var permission = typeof(Permissions.BasePlatformPermission);
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)),
                prefix: new HarmonyMethod(typeof(Patches), nameof(PermissionStatusPrefix)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePermission.RequestAsync)),
                prefix: new HarmonyMethod(typeof(Patches), nameof(PermissionRequestPrefix)));
            var alertManager = typeof(Microsoft.Maui.Controls.Application).Assembly
                .GetType("Microsoft.Maui.Controls.Platform.AlertManager")!;
            harmony.Patch(alertManager.GetMethod("RequestAlert", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                prefix: new HarmonyMethod(typeof(Patches), nameof(AlertPrefix)));
        }

        private static bool PermissionStatusPrefix(object __instance, ref Task<PermissionStatus> __result)
        {
            bool granted = __instance switch
            {
                Permissions.LocationWhenInUse or Permissions.LocationAlways => _current.LocationAllowed,
                Permissions.PostNotifications => _current.NotificationsAllowed,
                _ => true
            };
            __result = Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            return false;
        }

        /// <summary>A permission not granted is asked for in the phone's dialog, which only the main thread opens.</summary>
        private static bool PermissionRequestPrefix(object __instance, ref Task<PermissionStatus> __result)
        {
            PermissionStatusPrefix(__instance, ref __result);
            if (__result.Result == PermissionStatus.Granted)
                return false;
            if (!MainThread.IsMainThread)
                __result = Task.FromException<PermissionStatus>(new PermissionException("Permission request must be invoked on main thread."));
            else
                _current._output.WriteLine($"permission: {__instance.GetType().Name} asked");
            return false;
        }

        private static bool AlertPrefix(AlertArguments arguments)
        {
            _current._output.WriteLine($"alert: {arguments.Title}: {arguments.Message?.ReplaceLineEndings(" ")}");
            // Every alert is answered false at once, with no one to choose a button, whereas MAUI
            // waits for the user's tap.
            arguments.SetResult(false);
            return false;
        }
    }
}
