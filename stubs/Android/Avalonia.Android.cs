// Stand-in for Avalonia.Android's AvaloniaMainActivity: on this machine it hands the app to
// Avalonia's own desktop lifetime, so the app shows its MainWindow.
using Android.OS;

namespace Avalonia.Android;

public class AvaloniaMainActivity<TApp> : global::Android.App.Activity where TApp : Application, new()
{
    protected virtual AppBuilder CustomizeAppBuilder(AppBuilder builder) => builder;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        CustomizeAppBuilder(AppBuilder.Configure<TApp>().UsePlatformDetect()).StartWithClassicDesktopLifetime([]);
    }
}
