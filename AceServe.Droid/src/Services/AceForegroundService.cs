using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AceServe.Droid.Engine;

namespace AceServe.Droid.Services;

/// <summary>
/// Keeps the engine running in the foreground with its notification; the STOP action that the
/// notification sends stops the engine and the service.
/// </summary>
[Service(Exported = false)]
public class AceForegroundService : Service
{
    public const string ActionStop = "org.free.aceserve.action.STOP";

    public override IBinder? OnBind(Intent? intent) => null;

    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {
        if (intent?.Action == ActionStop)
        {
            _ = RunAsync(async () =>
            {
                await Python.EnsureFinishedAsync();
                // A start sent while the engine was stopping keeps the service and its notification.
                if (StopSelfResult(startId))
                    StopForeground(StopForegroundFlags.Remove);
            });
            return StartCommandResult.NotSticky;
        }

        StartForeground(NotificationHelper.NotificationId, NotificationHelper.BuildForegroundNotification(this));
        _ = RunAsync(() => Python.EnsureStartedAsync());
        return StartCommandResult.Sticky;
    }

    private async Task RunAsync(Func<Task> work)
    {
        try
        {
            await Task.Run(work);
        }
        catch (Exception e)
        {
            NotificationHelper.ShowErrorNotification(this, "Ace Serve error", e.Message);
        }
    }
}
