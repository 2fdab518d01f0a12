// Stand-in for the Plugin.LocalNotification package (not served here): the phone's notifications.
// A shown notification is written as "notification: <title> | <text> | <returning data>", and the
// permission request answers as the phone stand-in was told (granted unless denied).
namespace Plugin.LocalNotification
{
    public static class LocalNotificationCenter
    {
        public static NotificationService Current { get; } = new();
    }

    public class NotificationService
    {
        /// <summary>Whether the user lets the app notify; the phone stand-in sets it.</summary>
        public bool PermissionGranted { get; set; } = true;

        /// <summary>Where shown notifications are written; the phone stand-in sets it.</summary>
        public TextWriter Output { get; set; } = Console.Out;

        public Task<bool> Show(NotificationRequest request)
        {
            if (!PermissionGranted)
                return Task.FromResult(false);
            Output.WriteLine($"notification: {request.Title} | {request.Description} | {request.ReturningData}");
            return Task.FromResult(true);
        }

        public Task<bool> RequestNotificationPermission() => Task.FromResult(PermissionGranted);
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public AndroidOption.AndroidOptions Android { get; set; }
        public NotificationRequestSchedule Schedule { get; set; }
    }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public class AndroidOptions
    {
        public bool AutoCancel { get; set; }
        public AndroidIcon IconSmallName { get; set; }
    }

    public class AndroidIcon
    {
        public string ResourceName { get; set; }
    }
}
