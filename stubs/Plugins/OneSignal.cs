// Stand-in for the OneSignal push-notification SDK: only the members src calls. No push service
// is reached; the device has not been asked for permission until the app requests it, and a
// request is answered by the user granting it.
using System.Threading.Tasks;
using OneSignalSDK.Notifications.Models;
using OneSignalSDK.User.Models;

namespace OneSignalSDK
{
    public static class OneSignal
    {
        public static bool ConsentRequired { get; set; }
        public static string AppId { get; private set; }
        public static NotificationsManager Notifications { get; } = new NotificationsManager();
        public static UserManager User { get; } = new UserManager();

        public static void Initialize(string appId)
        {
            AppId = appId;
            User.PushSubscription.Id = System.Guid.NewGuid().ToString();
        }
    }

    public sealed class NotificationsManager
    {
        public NotificationPermission PermissionNative { get; private set; } = NotificationPermission.NotDetermined;

        public Task<bool> RequestPermissionAsync(bool fallbackToSettings)
        {
            PermissionNative = NotificationPermission.Authorized;
            OneSignal.User.PushSubscription.Subscribe();
            return Task.FromResult(true);
        }
    }

    public sealed class UserManager
    {
        public PushSubscription PushSubscription { get; } = new PushSubscription();
    }

    public sealed class PushSubscription : IPushSubscription
    {
        public string Id { get; internal set; } = "";
        public string Token { get; private set; } = "";
        public bool OptedIn { get; private set; }
        internal void Subscribe()
        {
            if (string.IsNullOrEmpty(OneSignal.AppId)) return;
            Token = System.Guid.NewGuid().ToString("N");
            OptedIn = true;
        }
    }
}

namespace OneSignalSDK.Notifications.Models
{
    public enum NotificationPermission { Default = -1, NotDetermined = 0, Denied = 1, Authorized = 2 }
}

namespace OneSignalSDK.User.Models
{
    public interface IPushSubscription
    {
        string Id { get; }
        string Token { get; }
        bool OptedIn { get; }
    }
}

namespace OneSignalPush.MiniJSON
{
    // src names this namespace in a using and calls nothing in it.
    internal static class Json { }
}
