using AceServe.Services;
using AceServe.ViewModels;
using AceServe.Views;
using Autofac;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ICE;

namespace AceServe;

/// <summary>
/// The shared app. The platform head registers IEngineManager and IPlayerLauncher into
/// Locator.Builder before it starts.
/// </summary>
public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        var builder = Locator.Builder;
        builder.RegisterType<DialogManager>().SingleInstance();
        builder.RegisterType<NavigationManager>().SingleInstance();
        builder.RegisterType<ToastManager>().SingleInstance();
        builder.RegisterType<MainViewModel>().SingleInstance();
        builder.RegisterInstance(AceDatabase.Instance);
        builder.RegisterInstance(new Services.Loaders.AceListLoader("127.0.0.1", 6878));
        builder.RegisterType<PlayListManager>().SingleInstance();
        builder.RegisterType<NotStartedViewModel>();
        builder.RegisterType<HomeViewModel>();
        builder.RegisterType<PlalistViewModel>();
        builder.RegisterType<CategoryViewModel>();
        builder.RegisterType<SearchViewModel>();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = Locator.Current.Resolve<MainViewModel>() };
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
            singleView.MainView = new MainView { DataContext = Locator.Current.Resolve<MainViewModel>() };

        base.OnFrameworkInitializationCompleted();
    }
}
