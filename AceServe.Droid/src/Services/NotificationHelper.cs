/*
 * Builds and posts the app's Android notifications: an ongoing, low-priority foreground-service
 * notification with a STOP action aimed back at AceForegroundService, and high-priority error
 * notifications. Every path that builds a notification first calls EnsureChannelCreated, so on API
 * 26+ the target channel exists before anything is posted to it. Text updates rebuild the whole
 * foreground notification and post it under NotificationId, which replaces the one already shown.
 * Errors share ErrorNotificationId, so a newer error replaces an older one. When the Android 13
 * notification permission is missing, errors are shown as a Toast instead.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;

namespace AceServe.Droid.Services
{
    internal static class NotificationHelper
    {
        /// <summary>
        /// The foreground notification and its updates share NotificationId, so each update
        /// replaces the visible notification instead of adding a second one.
        /// </summary>
        public const string ChannelId = "ace_service_channel";
        public const int NotificationId = 1001;
        public const string ErrorChannelId = "ace_service_errors";
        public const int ErrorNotificationId = 2001;

        public static void EnsureChannelCreated(Context context)
        {
            // Notification channels exist only from API 26; below that, NotificationCompat ignores
            // the channel ID and uses the priority set on the builder.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                var mgr = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // Foreground service channel
                if (mgr.GetNotificationChannel(ChannelId) == null)
                {
                    var channel = new NotificationChannel(ChannelId, "Ace Service", NotificationImportance.Low)
                    {
                        Description = "Foreground service notifications for Ace",
                        LockscreenVisibility = NotificationVisibility.Public
                    };
                    mgr.CreateNotificationChannel(channel);
                }
                // Error notifications channel
                if (mgr.GetNotificationChannel(ErrorChannelId) == null)
                {
                    // High importance lets error notifications sound and pop up, unlike the Low
                    // importance of the service channel.
                    var errChannel = new NotificationChannel(ErrorChannelId, "Ace Service Errors", NotificationImportance.High)
                    {
                        Description = "Error notifications for Ace",
                        LockscreenVisibility = NotificationVisibility.Public
                    };
                    mgr.CreateNotificationChannel(errChannel);
                }
            }
        }

        public static Android.App.Notification BuildForegroundNotification(Context context, string? contentText = null)
        {
            EnsureChannelCreated(context);

            // The STOP action sends this explicit intent, limited to the app's own package, so the
            // service receives ActionStop. Request code 0 with UpdateCurrent means every rebuild
            // reuses the same PendingIntent slot.
            var stopIntent = new Intent(context, typeof(AceForegroundService))
                .SetAction(AceForegroundService.ActionStop)
                .SetPackage(context.PackageName);

            // PendingIntent.FLAG_IMMUTABLE (API 31+) or FLAG_UPDATE_CURRENT for older versions
            var stopPendingIntent = PendingIntent.GetService(
                context,
                0,
                stopIntent,
                Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S
                    ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent  // FLAG_IMMUTABLE | FLAG_UPDATE_CURRENT
                    : PendingIntentFlags.UpdateCurrent);

            // Resolve content text (allow dynamic updates)
            var resolvedText = string.IsNullOrWhiteSpace(contentText) ? "Ace Serve started" : contentText;

            // A null or blank contentText falls back to "Ace Serve started". For example, an
            // update with "  " shows the default text.
            var builder = new NotificationCompat.Builder(context, ChannelId)
                .SetContentTitle("Ace Serve")
                .SetContentText(resolvedText)
                .SetSmallIcon(AceServe.Droid.Resource.Drawable.ic_status_logo)
                .SetOngoing(true)
                .AddAction(new NotificationCompat.Action.Builder(0, "STOP", stopPendingIntent).Build())
                .SetCategory(Notification.CategoryService)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetOnlyAlertOnce(true)
				// Tint action icons/text in our accent (works best for framework Action.Builder; for 
				// NotificationCompat, tinting may be limited by system theme)
                .SetColor(unchecked((int)Color.Rgb(33, 150, 243)));

            return builder.Build();
        }

        /// <summary>
        /// The notification is rebuilt from scratch and posted under the same ID.
        /// SetOnlyAlertOnce(true) keeps repeated text updates silent.
        /// </summary>
        public static void UpdateForegroundNotificationText(Context context, string contentText)
        {
            var manager = AndroidX.Core.App.NotificationManagerCompat.From(context);
            var notif = BuildForegroundNotification(context, contentText);
            manager.Notify(NotificationId, notif);
        }

        public static void ShowErrorNotification(Context context, string title, string message)
        {
            EnsureChannelCreated(context);

            // Android 13 (API 33) runtime notification permission guard
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
            {
                // On API 33+, posting without PostNotifications would show nothing, so a missing
                // grant routes the error to a Toast.
                if (context.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                {
                    // Fallback: show a Toast on the main thread so the error is still visible
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        // The Toast is posted to the main looper because this method may be called
                        // from a background thread. The empty catch keeps a failed Toast from
                        // throwing inside that callback.
                        try { Android.Widget.Toast.MakeText(context, title + ": " + message, ToastLength.Long)?.Show(); } catch { }
                    });
                    // Returning here skips the notification entirely when permission is missing.
                    return;
                }
            }

            // Optional: intent to open the app
            var launchIntent = context.PackageManager?.GetLaunchIntentForPackage(context.PackageName);
            // The launch intent is null when the package has no launcher activity; the
            // notification is then posted without a tap action.
            PendingIntent? contentPendingIntent = null;
            if (launchIntent != null)
            {
                // NewTask is required to start an activity from a non-activity context. ClearTop
                // reuses an existing instance of the launch activity instead of stacking a new
                // one.
                launchIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                contentPendingIntent = PendingIntent.GetActivity(
                    context,
                    0,
                    launchIntent,
                    Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S
                        ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent  // FLAG_IMMUTABLE | FLAG_UPDATE_CURRENT
                        : PendingIntentFlags.UpdateCurrent);
            }

            var resolvedMessage = string.IsNullOrWhiteSpace(message) ? "Unexpected error" : message;
            // A blank title or message gets a default value. BigTextStyle shows the full message
            // when the notification is expanded. SetOnlyAlertOnce(false) makes each replacing
            // error alert again.
            var builder = new NotificationCompat.Builder(context, ErrorChannelId)
                .SetContentTitle(string.IsNullOrWhiteSpace(title) ? "Ace Serve error" : title)
                .SetContentText(resolvedMessage)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(resolvedMessage))
                .SetSmallIcon(AceServe.Droid.Resource.Drawable.ic_status_logo)
                .SetAutoCancel(true)
                .SetOnlyAlertOnce(false)
                .SetPriority(NotificationCompat.PriorityHigh);

            if (contentPendingIntent != null)
            {
                builder.SetContentIntent(contentPendingIntent);
            }

            var notification = builder.Build();
            var manager = AndroidX.Core.App.NotificationManagerCompat.From(context);
            manager.Notify(ErrorNotificationId, notification);
        }
    }
}
