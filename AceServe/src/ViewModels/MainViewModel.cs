/*
 * Coordinates the engine, playlists, navigation and toast notifications for the app shell. Start
 * and stop commands call the engine manager only when its running state calls for it, and turn
 * failures into error toasts rather than rethrowing. CheckEngineAndStart picks the home or
 * not-started page from the engine state. A one-second timer then keeps the shown page in step
 * with whether the engine is running. Toast helpers hop onto the UI thread before building a
 * bottom-centered, click-dismissable toast.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using AceServe.Services;
using AceServe.Views;
using Autofac;
using Avalonia.Threading;
using ICE;

namespace AceServe.ViewModels;

public class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Polls the engine state each second; its tick handler redirects navigation when the running
    /// state and the current page disagree.
    /// </summary>
    private DispatcherTimer serverStatusTimer;

    public DialogManager DialogManager { get; private set; }

    public NavigationManager NavigationManager { get; private set; }

    public ToastManager ToastManager { get; private set; }
    
    public IEngineManager EngineManager { get; }
    
    public AceDatabase AceDatabase { get; }

    public PlayListManager PlayListManager { get; }

    public MainViewModel(
        DialogManager dialogManager,
        NavigationManager navigationManager,
        ToastManager toastManager,
        IEngineManager engineManager,
        AceDatabase aceDatabase,
        PlayListManager playListManager
    )
    {
        DialogManager = dialogManager;
        NavigationManager = navigationManager;
        ToastManager = toastManager;
        EngineManager = engineManager;
        AceDatabase = aceDatabase;
        PlayListManager = playListManager;

        // Setting IsEnabled to true starts the timer here, so tick-driven redirection can run
        // before CheckEngineAndStart is called.
        serverStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1), IsEnabled = true };
        serverStatusTimer.Tick += ServerStatusTimerTick;
    }

    /// <summary>
    /// Does nothing if the engine already runs; an exception from starting becomes an eight-second
    /// error toast and is not rethrown.
    /// </summary>
    public async Task StartAceServeCommand()
    {
        if (EngineManager.IsRunning == false)
        {
            try
            {
                await EngineManager.StartEngineAsync();
            }
            catch (Exception e)
            {
                ShowError("Failed to start AceServe:\n" + e.Message, "Start Error", 8);
            }
        }
    }

    /// <summary>
    /// Mirror of the start command: skipped when the engine is stopped, and failures are shown as
    /// an error toast.
    /// </summary>
    public async Task StopAceServeCommand()
    {
        if (EngineManager.IsRunning)
        {
            try
            {
                await EngineManager.StopEngineAsync();
            }
            catch (Exception e)
            {
                ShowError("Failed to stop AceServe:\n" + e.Message, "Stop Error", 8);
            }
        }
    }

    public async Task LoadStreamSourcesCommand()
    {
        if (EngineManager.IsRunning)
        {
            await LoadStreamSources();
        }
    }

    /// <summary>
    /// Same as LoadStreamSourcesCommand but passes force: true to the playlist manager; both do
    /// nothing while the engine is stopped.
    /// </summary>
    public async Task ForceLoadStreamSourcesCommand()
    {
        if (EngineManager.IsRunning)
        {
            await LoadStreamSources(force: true);
        }
    }

    /// <summary>
    /// Returns before the toast is shown, so callers on any thread can report errors; delay is
    /// handed to the toast builder.
    /// </summary>
    public void ShowError(string message, string title = "Error", int delay = 8)
    {
        Dispatcher.UIThread.InvokeAsync(() => ShowErrorImpl(message, title, delay));
    }

    public void ShowWarning(string message, string title = "Warning", int delay = 8)
    {
        Dispatcher.UIThread.InvokeAsync(() => ShowWarningImpl(message, title, delay));
    }

    public void ShowSuccess(string message, string title = "Information")
    {
        Dispatcher.UIThread.InvokeAsync(() => ShowSuccessImpl(message, title));
    }

    /// <summary>
    /// Reports success only when the playlist load returns true; a false result shows nothing, and
    /// exceptions become an error toast. The count is read after the load, so it reflects the
    /// reloaded sources.
    /// </summary>
    private async Task LoadStreamSources(bool force = false)
    {
        try
        {
            var isSuccess = await PlayListManager.LoadPlayLists(force);
            var sourcesCount = AceDatabase.StreamSources.Count();
            
            if (isSuccess)
            {
                ShowSuccess($"Playlist reloaded successfully.\n{sourcesCount} streams found", "Playlist Reloaded");
            }
        }
        catch (Exception e)
        {
            ShowError("Failed to load stream sources:\n" + e.Message, "Load Error", 8);
        }
    }

    public async Task CheckEngineAndStart()
    {
        if (EngineManager.IsRunning == false)
        {
            // Each branch resolves a fresh view model from the container and navigates in Clear
            // mode on the UI thread, awaited so the page is set before the timer call.
            await Dispatcher.UIThread.InvokeAsync(() => NavigationManager.NavigateToAsync(new NotStartedView
            {
                DataContext = Locator.Current.Resolve<NotStartedViewModel>()
            }, NavigationMode.Clear));
        }
        else
        {
            await Dispatcher.UIThread.InvokeAsync(() => NavigationManager.NavigateToAsync(new HomeView
            {
                DataContext = Locator.Current.Resolve<HomeViewModel>()
            }, NavigationMode.Clear));
        }

        serverStatusTimer.Start();
    }

    /// <summary>
    /// When stopped, switches to the not-started page unless it is already shown. When running,
    /// replaces the not-started page or an empty page with home, and otherwise keeps whatever page
    /// the user is on. The navigation is not awaited.
    /// </summary>
    private void ServerStatusTimerTick(object? sender, EventArgs e)
    {
        if (EngineManager.IsRunning == false)
        {
            if (NavigationManager.CurrentPage is null || NavigationManager.CurrentPage.GetType() != typeof(NotStartedView))
            {
                Dispatcher.UIThread.InvokeAsync(() => NavigationManager.NavigateToAsync(new NotStartedView
                {
                    DataContext = Locator.Current.Resolve<NotStartedViewModel>()
                }, NavigationMode.Clear));
            }
        }
        else if (EngineManager.IsRunning)
        {
            if (NavigationManager.CurrentPage is null || NavigationManager.CurrentPage.GetType() == typeof(NotStartedView))
            {
                Dispatcher.UIThread.InvokeAsync(() => NavigationManager.NavigateToAsync(new HomeView
                {
                    DataContext = Locator.Current.Resolve<HomeViewModel>()
                }, NavigationMode.Clear));
            }
        }
    }

    private void ShowWarningImpl(string message, string title, int delay)
    {
        ToastManager.CreateToast(title).WithContent(message).DismissOnClick().OnBottomCenter()
            .WithDelay(delay).ShowWarning();
    }

    private void ShowErrorImpl(string message, string title, int delay)
    {
        ToastManager.CreateToast(title).WithContent(message).DismissOnClick().OnBottomCenter()
            .WithDelay(delay).ShowError();
    }

    /// <summary>
    /// Success toasts use a fixed four-second delay, unlike the caller-chosen delay of warnings and
    /// errors.
    /// </summary>
    private void ShowSuccessImpl(string message, string title)
    {
        ToastManager.CreateToast(title).WithContent(message).DismissOnClick().OnBottomCenter()
            .WithDelay(4).ShowSuccess();
    }
}
