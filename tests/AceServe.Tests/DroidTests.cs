/*
 * Tests AceServe.Droid's classes against StandIn.Device, which records the activities,
 * notifications and toasts it is given, along with the permissions it denies. Each test drives one
 * class: Bundle unpacks the engine into a folder, Rpc answers JSON-RPC lines on Rpc.Port,
 * PlayerLauncher turns URLs into view intents, and NotificationHelper builds, updates and posts
 * notifications. The device collections are static and shared between tests. Tests therefore read
 * the last entry, remove what they check for, or clear what they change in a finally block, as
 * they do with the SDK level.
 */
using System.Net.Sockets;
using System.Text.Json.Nodes;
using AceServe.Droid.Engine;
using AceServe.Droid.Services;
using Android.App;
using Build = Android.OS.Build;
using BuildVersionCodes = Android.OS.BuildVersionCodes;
using StandIn;

namespace AceServe.Tests;

/// <summary>
/// AceServe.Droid's own classes on the device stand-in.
/// </summary>
public class DroidTests
{
    [Fact]
    public void Bundle_IsUnpackedAgainOnlyWhenForced()
    {
        // A fresh GUID-named folder, so files left by an earlier run cannot make the first extract
        // skip its work.
        var dir = Path.Combine(TestEnvironment.Dir, "bundle-" + Guid.NewGuid());
        Bundle.ExtractBundle(dir);
        var engine = Path.Combine(dir, "engine.py");
        Assert.True(File.Exists(Path.Combine(dir, "engine_version.json")));

        // The changed file survives a second extract without force, showing that an existing
        // bundle is left as it is.
        File.WriteAllText(engine, "changed");
        Bundle.ExtractBundle(dir);
        Assert.Equal("changed", File.ReadAllText(engine));

        // With force the files are written again, overwriting the change.
        Bundle.ExtractBundle(dir, force: true);
        Assert.NotEqual("changed", File.ReadAllText(engine));
    }

    [Fact]
    public async Task Rpc_AnswersEachRequestLineWithItsId_UntilFinished()
    {
        await Rpc.EnsureStartedAsync();
        // Calling it a second time on a server that is already running must not throw.
        await Rpc.EnsureStartedAsync();
        using (var client = new TcpClient())
        {
            await client.ConnectAsync("127.0.0.1", Rpc.Port);
            var stream = client.GetStream();
            using var writer = new StreamWriter(stream) { AutoFlush = true };
            using var reader = new StreamReader(stream);
            // Requests go one JSON object per line, and each is answered with one reply line.
            await writer.WriteLineAsync("{\"jsonrpc\": \"2.0\", \"id\": 7, \"method\": \"get_status\"}");
            var reply = JsonNode.Parse((await reader.ReadLineAsync())!)!;
            // The reply carries the request's id, 7; get_status comes back as an error whose
            // message names the method.
            Assert.Equal(7, (int)reply["id"]!);
            Assert.Contains("get_status", (string)reply["error"]!["message"]!);
        }

        // Once EnsureFinishedAsync has run, the port no longer accepts connections.
        await Rpc.EnsureFinishedAsync();
        using var late = new TcpClient();
        await Assert.ThrowsAsync<SocketException>(() => late.ConnectAsync("127.0.0.1", Rpc.Port));
    }

    [Fact]
    public async Task PlayerLauncher_HandsTheDeviceAVideoIntent_WithFilesAsContentUris()
    {
        var launcher = new PlayerLauncher();
        await launcher.LaunchPlayerAsync("http://127.0.0.1:6878/ace/getstream?infohash=ab");
        var intent = Device.Activities.Last();
        Assert.Equal(Android.Content.Intent.ActionView, intent.Action);
        Assert.Equal("video/*", intent.Type);
        Assert.Equal("http://127.0.0.1:6878/ace/getstream?infohash=ab", intent.Data!.ToString());

        await launcher.LaunchPlayerAsync("file:///sdcard/clip.ts");
        // At the default SDK level a file URL becomes a content URI under the fileprovider
        // authority, with the file's path after root.
        Assert.Equal("content://org.free.aceserve.fileprovider/root/sdcard/clip.ts", Device.Activities.Last().Data!.ToString());

        // At SDK level 23 the file URL must pass through unchanged.
        Build.VERSION.SdkInt = (BuildVersionCodes)23;
        try
        {
            await launcher.LaunchPlayerAsync("file:///sdcard/clip.ts");
            Assert.Equal("file:///sdcard/clip.ts", Device.Activities.Last().Data!.ToString());
        }
        finally
        {
            // Put back in finally so the other tests run at the usual level even after a failed
            // assert.
            Build.VERSION.SdkInt = BuildVersionCodes.UpsideDownCake;
        }
    }

    [Fact]
    public void ForegroundNotification_CarriesStop_AndItsTextUpdates()
    {
        var context = Application.Context;
        // The notification must carry exactly one action, and its pending intent must name
        // AceForegroundService with ActionStop, so tapping STOP reaches the service.
        var stop = Assert.Single(NotificationHelper.BuildForegroundNotification(context).Actions);
        Assert.Equal("STOP", stop.Title);
        Assert.Equal(AceForegroundService.ActionStop, stop.Intent.Intent.Action);
        Assert.Equal(typeof(AceForegroundService), stop.Intent.Intent.Component);

        NotificationHelper.UpdateForegroundNotificationText(context, "Engine ready");
        // The update reposts under NotificationId, replacing the notification stored there on the
        // device.
        Assert.Equal("Engine ready", Device.Notifications[NotificationHelper.NotificationId].Text);
    }

    [Fact]
    public void ErrorNotification_BecomesAToast_WithoutPostNotificationsOnSdk33()
    {
        var context = Application.Context;
        // With this permission denied, the error must go to a toast in the form title: message
        // instead of a notification.
        Device.DeniedPermissions.Add(Android.Manifest.Permission.PostNotifications);
        try
        {
            // Removed first, so an error notification from an earlier test cannot fail the check
            // below.
            Device.Notifications.Remove(NotificationHelper.ErrorNotificationId);
            NotificationHelper.ShowErrorNotification(context, "Engine", "crashed");
            Assert.Equal("Engine: crashed", Device.Toasts.Last());
            Assert.False(Device.Notifications.ContainsKey(NotificationHelper.ErrorNotificationId));
        }
        finally
        {
            // Cleared in finally so the denied permission does not leak into other tests.
            Device.DeniedPermissions.Clear();
        }

        // With the permission granted again, the error is posted as a notification whose text is
        // the message alone.
        NotificationHelper.ShowErrorNotification(context, "Engine", "crashed again");
        Assert.Equal("crashed again", Device.Notifications[NotificationHelper.ErrorNotificationId].Text);
    }
}
