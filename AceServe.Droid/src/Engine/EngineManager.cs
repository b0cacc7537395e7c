using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AceServe.Droid.Services;
using AceServe.Services;

namespace AceServe.Droid.Engine;

/// <summary>
/// Runs the engine through AceForegroundService; each call waits until the engine has started or
/// stopped.
/// </summary>
public class EngineManager : IEngineManager
{
    public bool IsRunning => Python.IsRunning;

    public async Task StartEngineAsync()
    {
        var context = Application.Context;
        context.StartForegroundService(new Intent(context, typeof(AceForegroundService)));
        await WaitUntilRunningAsync(true);
    }

    public async Task StopEngineAsync()
    {
        var context = Application.Context;
        context.StartService(new Intent(context, typeof(AceForegroundService)).SetAction(AceForegroundService.ActionStop));
        await WaitUntilRunningAsync(false);
    }

    private async Task WaitUntilRunningAsync(bool running)
    {
        for (var i = 0; i < 100 && IsRunning != running; i++)
            await Task.Delay(100);
        if (IsRunning != running)
            throw new TimeoutException(running ? "The engine did not start" : "The engine did not stop");
    }
}
