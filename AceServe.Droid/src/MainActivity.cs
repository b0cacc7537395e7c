using Android.App;
using AceServe.Droid.Engine;
using AceServe.Droid.Services;
using AceServe.Services;
using Autofac;
using Avalonia;
using Avalonia.Android;
using Avalonia.ReactiveUI;

namespace AceServe.Droid;

/// <summary>
/// The app's start: registers the Android services, then starts the shared App.
/// </summary>
[Activity(Label = "AceServe", MainLauncher = true)]
public class MainActivity : AvaloniaMainActivity<App>
{
    protected override AppBuilder CustomizeAppBuilder(AppBuilder builder)
    {
        Locator.Builder.RegisterType<EngineManager>().As<IEngineManager>().SingleInstance();
        Locator.Builder.RegisterType<PlayerLauncher>().As<IPlayerLauncher>().SingleInstance();

        return base.CustomizeAppBuilder(builder)
            .WithInterFont()
            .UseReactiveUI();
    }
}
