// Stand-in for Android.OS, Android.Widget, Android.Graphics, Android.Manifest and Android.Webkit:
// the SDK level the device reports (settable), its main looper, toasts and colours.
using Android.Content;
using StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, N = 24, O = 26, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new();
    }

    /// <summary>
    /// Runs what is posted to it at once, on the caller's thread.
    /// </summary>
    public class Handler(Looper looper)
    {
        public bool Post(Action action)
        {
            action();
            return true;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        private string _text = string.Empty;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new() { _text = text };

        public void Show()
        {
            Device.Toasts.Add(_text);
            Device.Print($"toast: {_text}");
        }
    }
}

namespace Android.Graphics
{
    public static class Color
    {
        public static int Rgb(int red, int green, int blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// LinkOpenerHelper imports this namespace and calls nothing of it.
    /// </summary>
    public class MimeTypeMap
    {
    }
}
