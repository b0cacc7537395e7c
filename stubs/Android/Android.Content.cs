// Stand-in for Android.Content, Android.Content.PM, Android.Net and Java.IO: intents, the context
// with its folders and permissions, URIs and files, on the stand-in device (StandIn.Device).
using Android.App;
using Android.Content.PM;
using StandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x04000000, NewTask = 0x10000000 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action, Android.Net.Uri? uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context context, Type type) => Component = type;

        public string? Action { get; private set; }
        public Android.Net.Uri? Data { get; private set; }
        public string? Type { get; private set; }
        public string? Package { get; private set; }
        public Type? Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string? package) { Package = package; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent SetDataAndType(Android.Net.Uri uri, string type)
        {
            Data = uri;
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string? title) => new(ActionChooser, target.Data);

        public override string ToString() => $"act={Action} dat={Data} typ={Type} flg={Flags} cmp={Component?.Name}";
    }

    public class Context
    {
        public const string NotificationService = "notification";

        public string PackageName => "org.free.aceserve";
        public Java.IO.File FilesDir => new(Directory.CreateDirectory(Path.Combine(Device.Dir, "files")).FullName);
        public ApplicationInfo ApplicationInfo => new() { NativeLibraryDir = Device.NativeLibraryDir };
        public PackageManager PackageManager => new();

        public object GetSystemService(string name) => new NotificationManager();

        public Permission CheckSelfPermission(string permission) =>
            Device.DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;

        public void StartActivity(Intent intent) => Device.StartActivity(intent);
        public void StartService(Intent intent) => Device.StartService(this, intent);
        public void StartForegroundService(Intent intent) => Device.StartService(this, intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public class ApplicationInfo
    {
        public string? NativeLibraryDir { get; init; }
    }

    public class PackageManager
    {
        public Intent? GetLaunchIntentForPackage(string packageName) => new Intent(Intent.ActionMain).SetPackage(packageName);
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri _uri;
        private Uri(System.Uri uri) => _uri = uri;

        public static Uri Parse(string uriString) => new(new System.Uri(uriString));
        public string Scheme => _uri.Scheme;
        public string Path => _uri.LocalPath;
        public override string ToString() => _uri.OriginalString;
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string AbsolutePath { get; } = System.IO.Path.GetFullPath(path);
    }
}
