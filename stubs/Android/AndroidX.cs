// Stand-in for AndroidX.Core: NotificationCompat builds the device's notifications,
// NotificationManagerCompat posts them to the stand-in device, FileProvider makes content URIs.
using Android.App;
using Android.Content;
using StandIn;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityLow = -1;
        public const int PriorityHigh = 1;

        public class Style
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string? text) => this;
        }

        public class Action(string title, PendingIntent intent)
        {
            public string Title { get; } = title;
            public PendingIntent Intent { get; } = intent;

            public class Builder(int icon, string title, PendingIntent intent)
            {
                public Action Build() => new(title, intent);
            }
        }

        public class Builder(Context context, string channelId)
        {
            private string? _title;
            private string? _text;
            private readonly List<Action> _actions = [];

            public Builder SetContentTitle(string title) { _title = title; return this; }
            public Builder SetContentText(string text) { _text = text; return this; }
            public Builder AddAction(Action action) { _actions.Add(action); return this; }
            /// <summary>
            /// Unlike AndroidX, which keeps each of these settings on the notification it builds,
            /// this stub drops the icon, ongoing flag, category, priority, colour, style,
            /// auto-cancel and content intent, so only title, text and actions reach Build.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetColor(int color) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => new() { Title = _title, Text = _text, Actions = _actions.ToList() };
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new();
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// The app's paths file shares the whole file system under the name "root".
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/root{file.AbsolutePath}");
    }
}
