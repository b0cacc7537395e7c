// Stand-in for Android.App: the app's context, activities, services and notifications, handed on
// to the stand-in device (StandIn.Device).
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.App;

public class Application
{
    public static Context Context { get; set; } = new();
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Label { get; set; }
    public bool MainLauncher { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
    public bool Exported { get; set; }
}

public class Activity : Context
{
    protected virtual void OnCreate(Bundle? savedInstanceState)
    {
    }

    internal void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
}

public enum StartCommandFlags { None = 0 }
public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
public enum StopForegroundFlags { Remove = 1 }

public abstract class Service : Context
{
    public virtual void OnCreate()
    {
    }

    public virtual StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

    public abstract IBinder? OnBind(Intent? intent);

    private int _foregroundId;

    public void StartForeground(int id, Notification notification)
    {
        _foregroundId = id;
        Device.Notify(id, notification);
    }

    public void StopForeground(StopForegroundFlags flags)
    {
        if (flags.HasFlag(StopForegroundFlags.Remove))
            Device.Notifications.Remove(_foregroundId);
    }

    internal int LastStartId;

    /// <summary>
    /// Stops the service only if startId is its most recent start.
    /// </summary>
    public bool StopSelfResult(int startId) => startId == LastStartId && Device.Services.Remove(GetType());
}

public class Notification
{
    public const string CategoryService = "service";
    public string? Title { get; init; }
    public string? Text { get; init; }
    public IReadOnlyList<AndroidX.Core.App.NotificationCompat.Action> Actions { get; init; } = [];

    public override string ToString() => $"{Title}: {Text}" + string.Concat(Actions.Select(a => $" [{a.Title}]"));
}

public enum NotificationImportance { Low = 2, High = 4 }
public enum NotificationVisibility { Public = 1 }

public class NotificationChannel(string id, string name, NotificationImportance importance)
{
    public string Id { get; } = id;
    public string? Description { get; set; }
    public NotificationVisibility LockscreenVisibility { get; set; }
}

public class NotificationManager
{
    private static readonly Dictionary<string, NotificationChannel> Channels = [];
    public NotificationChannel? GetNotificationChannel(string id) => Channels.GetValueOrDefault(id);
    public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
}

[Flags]
public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

public class PendingIntent
{
    public Intent Intent { get; private init; } = null!;
    public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new() { Intent = intent };
    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new() { Intent = intent };
}
