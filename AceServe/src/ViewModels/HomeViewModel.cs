/*
 * Home-screen view model that runs playlist loading or service stopping in the background while
 * exposing a busy flag. Each public command sets IsBusy, starts its worker without awaiting it and
 * returns immediately. The worker clears IsBusy when it finishes. Loading navigates to the
 * playlist view only when the database holds at least one stream source; otherwise it shows an
 * error.
 */
using AceServe.Services.Extensions;
using AceServe.Views;
using Autofac;
using ReactiveUI.SourceGenerators;
using System;
using System.Threading.Tasks;

namespace AceServe.ViewModels;

public partial class HomeViewModel : ViewModelBase
{
    [Reactive] private MainViewModel mainViewModel;
    [Reactive] private bool isBusy;

    public HomeViewModel(MainViewModel mainViewModel)
    {
        MainViewModel = mainViewModel;
    }

    /// <summary>
    /// The returned task finishes at once, so callers cannot await the load; errors are reported
    /// inside BrowsePlayList.
    /// </summary>
    public async Task BrowsePlayListCommand()
    {
        IsBusy = true;
        _ = BrowsePlayList();
    }

    private async Task BrowsePlayList()
    {
        try
        {
            try
            {
                await MainViewModel.LoadStreamSourcesCommand();

                // An empty playlist returns early, and the finally block still resets IsBusy.
                if (MainViewModel.AceDatabase.StreamSources.Count() == 0)
                {
                    MainViewModel.ShowError("No stream sources found in the playlist.", "Empty Playlist");
                    return;
                }

                // Navigate to PlalistView
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    await MainViewModel.NavigationManager.NavigateToAsync(new PlalistView
                    {
                        DataContext = Locator.Current.Resolve<PlalistViewModel>(),
                    });
                });
            }
            catch (Exception ex)
            {
                MainViewModel.ShowError($"{ex.Message}", "Failed to load playlist");
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task StopCommandImpl()
    {
        // Waits one second before asking MainViewModel to stop the service, then clears the busy
        // flag.
        await Task.Delay(1000);
        await MainViewModel.StopAceServeCommand();
        IsBusy = false;
    }

    public async Task StopCommand()
    {
        IsBusy = true;
        _ = StopCommandImpl();
    }
}
