/*
 * Code-behind for a view with three button handlers that pass local engine addresses to the
 * operating system. One opens the web interface, one copies the playlist address to the clipboard,
 * and one launches an acestream link built from a typed content ID. Failures are reported through
 * the view model's parent. The two launch handlers set the busy flag before awaiting and clear it
 * in a finally block, so it resets even when launching throws.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using AceServe.ViewModels;

namespace AceServe.Views;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Null when DataContext is not a HomeViewModel, in which case the browser and link handlers do
    /// nothing.
    /// </summary>
    private HomeViewModel? ViewModel => DataContext as HomeViewModel;


    public HomeView()
    {
        InitializeComponent();
    }

    private async void BrowserButton_Click(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is not null)
        {
            var uri = new Uri("http://127.0.0.1:6878/ui");
            if (TopLevel.GetTopLevel(this) is { } topLevel)
            {
                ViewModel.IsBusy = true;
                try
                {
                    await topLevel.Launcher.LaunchUriAsync(uri);
                }
                catch (Exception ex)
                {
                    ViewModel!.MainViewModel!.ShowError(ex.Message, "Open Web Interface");
                }
                finally
                {
                    ViewModel!.IsBusy = false;
                }
            }
        }
    }

    private async void LinkButton_Click(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is not null)
        {
            var url = new Uri("http://127.0.0.1:6878/pl.m3u");

            if (TopLevel.GetTopLevel(this) is { } topLevel)
            {
                try
                {
                    await topLevel.Clipboard!.SetTextAsync(url.ToString());
                    ViewModel!.MainViewModel!.ShowSuccess("Playlist URL copied to clipboard.\n" + url, "URL Copied");
                }
                catch (Exception ex)
                {
                    ViewModel!.MainViewModel!.ShowError(ex.Message, "Copy Playlist URL");
                }
            }
        }
    }

    private async void PlayButton_Click(object? sender, RoutedEventArgs e)
    {
        var txt = ContentIdTextBox.Text;

        if (string.IsNullOrEmpty(txt))
        {
            ViewModel!.MainViewModel!.ShowError("Invalid content ID", "Play Content ID");
            return;
        }

        if (txt.StartsWith("acestream://") == false)
            txt = $"acestream://{txt}";

        Uri uri;

        try
        {
            // Constructing the Uri rejects text that is not a valid absolute URI, and the message
            // is shown under the same title as the empty-input case.
            uri = new Uri(txt);
        }
        catch (Exception ex)
        {
            ViewModel!.MainViewModel!.ShowError(ex.Message, "Play Content ID");
            return;
        }

        // With no top level, nothing is launched, no message is shown, and the busy flag is left
        // untouched.
        if (TopLevel.GetTopLevel(this) is { } topLevel)
        {
            ViewModel!.IsBusy = true;

            try
            {
                await topLevel.Launcher.LaunchUriAsync(uri);
            }
            catch (Exception ex)
            {
                ViewModel!.MainViewModel!.ShowError(ex.Message, "Play Content ID");
            }
            finally
            {
                ViewModel!.IsBusy = false;
            }
        }
    }
}
