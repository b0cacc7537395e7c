/*
 * Shared base for screens that list stream sources. It holds the displayed items and launches a
 * player for a chosen source after logging it as recently watched. It also toggles favorites in
 * the database. Subclasses learn of favorite changes through the two events, which are raised only
 * after the matching database call returns without throwing.
 */
using AceServe.Services;
using AceServe.Services.Model;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AceServe.ViewModels;

public class BaseStreamSourcesViewModel : ViewModelBase
{
    public event Action<StreamSource>? ItemAddedToFavorites;

    public ObservableCollection<StreamSource> Items { get; } = [];
    public event Action<StreamSource>? ItemRemovedFromFavorites;
    public MainViewModel MainViewModel { get; }
    public IPlayerLauncher PlayerLauncher { get; }
    public AceDatabase AceDatabase { get; }

    public BaseStreamSourcesViewModel(MainViewModel mainViewModel, IPlayerLauncher playerLauncher, AceDatabase aceDatabase)
    {
        MainViewModel = mainViewModel;
        PlayerLauncher = playerLauncher;
        AceDatabase = aceDatabase;
    }

    public async Task BackCommand()
    {
        await MainViewModel.NavigationManager.BackAsync();
    }

    /// <summary>
    /// Logging the item as recently watched is best-effort: any exception is swallowed, so the
    /// player still launches.
    /// </summary>
    public async Task PlayAsync(StreamSource item)
    {
        try
        {
            AceDatabase.AddRecentlyWatched(item);
        }
        catch { }

        await PlayerLauncher.LaunchPlayerAsync(item.Url);
    }

    /// <summary>
    /// Checks the current favorite state in the database, then removes or adds the item, raises the
    /// matching event and shows a notice. If any step throws, including an event handler, the later
    /// steps are skipped and an error message is shown instead.
    /// </summary>
    public async Task AddRemoveToFavorites(StreamSource item)
    {
        try
        {
            if (AceDatabase.IsFavorite(item))
            {
                AceDatabase.RemoveFavorite(item);
                ItemRemovedFromFavorites?.Invoke(item);
                MainViewModel.ShowWarning($"{item.Name} removed from favorites");
            }
            else
            {
                AceDatabase.AddFavorite(item);
                ItemAddedToFavorites?.Invoke(item);
                MainViewModel.ShowSuccess($"{item.Name} added to favorites");
            }
        }
        catch (Exception ex)
        {
            MainViewModel.ShowError($"Error updating favorites: {ex.Message}");
            return;
        }
    }
}
