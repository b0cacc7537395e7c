using System.Net;
using System.Runtime.CompilerServices;
using AceServe.Droid;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;

[assembly: AvaloniaTestApplication(typeof(AceServe.Tests.TestActivity))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace AceServe.Tests;

/// <summary>
/// The app as MainActivity builds it, on the headless platform.
/// </summary>
public class TestActivity : MainActivity
{
    public static AppBuilder BuildAvaloniaApp() =>
        new TestActivity().CustomizeAppBuilder(AppBuilder.Configure<App>())
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

public static class TestEnvironment
{
    public static readonly string Dir = Directory.CreateTempSubdirectory("aceserve-tests").FullName;
    private static readonly HttpListener Listener = new();
    private static string _catalogue = string.Empty;

    /// <summary>
    /// The app's database and the device's storage go to a temporary folder; the catalogue comes
    /// from a loopback listener.
    /// </summary>
    [ModuleInitializer]
    public static void Initialize()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
        Environment.SetEnvironmentVariable("ACESERVE_DEVICE_DIR", Dir);
        ServeCatalogue();
        var port = 20000 + Environment.ProcessId % 20000;
        Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        Listener.Start();
        Environment.SetEnvironmentVariable("ACESERVE_CATALOGUE_URL", $"http://127.0.0.1:{port}/catalogue.json");
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await Listener.GetContextAsync();
                using var writer = new StreamWriter(context.Response.OutputStream);
                await writer.WriteAsync(_catalogue);
            }
        });
    }

    /// <summary>
    /// Serves the given catalogue, or the stand-in catalogue file when null.
    /// </summary>
    public static void ServeCatalogue(string? json = null) =>
        _catalogue = json ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));

    /// <summary>
    /// Lets the UI thread run until the condition holds, failing after the timeout.
    /// </summary>
    public static async Task Until(Func<bool> condition, int timeoutMs = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Presses the mouse at the middle of the target, optionally holding or moving it, then lets the UI run.
    /// </summary>
    public static async Task Press(Control target, int holdMs = 0, double move = 0)
    {
        var window = (Avalonia.Controls.Window)TopLevel.GetTopLevel(target)!;
        var at = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        if (move > 0)
            window.MouseMove(at + new Point(move, 0));
        if (holdMs > 0)
            await Task.Delay(holdMs);
        window.MouseUp(at + new Point(move, 0), MouseButton.Left);
        await Until(() => true);
    }
}
