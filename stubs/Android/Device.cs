// Stand-in for the device itself: what it was handed (activities, notifications, toasts), the
// services it runs, its permissions, and the launcher that starts the app's launcher activity.
using System.Reflection;
using Android.App;
using Android.Content;

namespace StandIn;

public static class Device
{
    public static List<Intent> Activities { get; } = [];
    public static Dictionary<int, Notification> Notifications { get; } = [];
    public static List<string> Toasts { get; } = [];
    public static HashSet<string> DeniedPermissions { get; } = [];
    internal static Dictionary<Type, Service> Services { get; } = [];
    private static int _startId;

    /// <summary>
    /// Folder of the device's storage; ACESERVE_DEVICE_DIR points it elsewhere.
    /// </summary>
    public static string Dir => Environment.GetEnvironmentVariable("ACESERVE_DEVICE_DIR")
                                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "aceserve-device");

    /// <summary>
    /// Where the app's native libraries are installed: the stand-in's device/lib folder.
    /// </summary>
    public static string NativeLibraryDir => Path.Combine(AppContext.BaseDirectory, "device", "lib");

    internal static void Print(string what) => Console.WriteLine($"[device] {what}");

    internal static void StartActivity(Intent intent)
    {
        Activities.Add(intent);
        Print($"start activity {intent}");
    }

    internal static void Notify(int id, Notification notification)
    {
        Notifications[id] = notification;
        Print($"notification {id}: {notification}");
    }

    internal static void StartService(Context context, Intent intent)
    {
        var type = intent.Component ?? throw new ArgumentException("The intent names no service");
        if (!Services.TryGetValue(type, out var service))
        {
            service = (Service)Activator.CreateInstance(type)!;
            Services[type] = service;
            service.OnCreate();
        }
        service.LastStartId = ++_startId;
        service.OnStartCommand(intent, StartCommandFlags.None, _startId);
    }

    /// <summary>
    /// Starts the activity that the app marks as its launcher, as the device's launcher does. URIs
    /// the app asks the system to open go to the device's own handler (device/bin/xdg-open).
    /// </summary>
    public static void Launch(Assembly app)
    {
        var bin = Path.Combine(AppContext.BaseDirectory, "device", "bin");
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var activity = (Activity)Activator.CreateInstance(type)!;
        activity.PerformCreate(null);
    }
}
