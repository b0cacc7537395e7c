/*
 * Lists stream categories and opens them. Construction loads categories from the database sorted
 * by name, with Favorites and Recently Watched pinned first, and refills the observable Categories
 * collection on the UI thread. Reload forces the playlists to be fetched again before rebuilding
 * the categories. Opening a category resolves a new category view model, fills it with that
 * category's streams and navigates to its view; search opens a separate page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AceServe.Services;
using AceServe.Services.Extensions;
using AceServe.Services.Model;
using AceServe.Views;
using Autofac;
using Avalonia.Threading;
using ReactiveUI.SourceGenerators;

namespace AceServe.ViewModels;

public partial class PlalistViewModel : ViewModelBase
{
    [Reactive] private bool isBusy;
    public MainViewModel MainViewModel { get; }
    public AceDatabase AceDatabase { get; }
    public ObservableCollection<CategoryItem> Categories { get; } = [];
    [Reactive] private int columnsCount = 2;
    
    public PlalistViewModel(MainViewModel mainViewModel, AceDatabase aceDatabase)
    {
        MainViewModel = mainViewModel;
        AceDatabase = aceDatabase;
        // The task is not awaited, so Categories may still be empty when the constructor returns.
        LoadCategories();
    }

    public async Task BackCommand()
    {
        MainViewModel.NavigationManager.BackAsync();
    }

    public async Task SearchCommand()
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var searchViewModel = Locator.Current.Resolve<SearchViewModel>();
            var view = new SearchView { DataContext = searchViewModel };
            await MainViewModel.NavigationManager.NavigateToAsync(view);
        });
    }

    public async Task ReloadCategoriesCommand()
    {
        IsBusy = true;

        try
        {
            // The forced load does nothing while the engine is stopped, but the categories are
            // rebuilt from the database either way.
            await MainViewModel.ForceLoadStreamSourcesCommand();
            await LoadCategories();
        }
        catch (Exception e)
        {
            MainViewModel.ShowError("Failed to load stream sources:\n" + e.Message, "Error", 8);
        }
        finally
        {
            IsBusy = false;
        }         
    }

    private async Task LoadCategories()
    {
        var categoryList =
            AceDatabase.GetCategories()
                .OrderBy(it => it.Name).ToList();

        // Inserting Recently Watched and then Favorites at index 0 yields Favorites, Recently
        // Watched, then the sorted categories; for example, [News, Sports] becomes [Favorites,
        // Recently Watched, News, Sports].
        categoryList.Insert(0, new CategoryItem { Name = "Recently Watched", ItemType = CategoryItemType.LastSeen });
        categoryList.Insert(0, new CategoryItem { Name = "Favorites", ItemType = CategoryItemType.Favorite });

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Clearing and re-adding inside one UI-thread call keeps all changes to the bound
            // collection on the UI thread.
            Categories.Clear();

            categoryList.ForEach(cat =>
            {
                Categories.Add(cat);
            });
        });
    }

    /// <summary>
    /// Chooses the source by item type: favorites are sorted by name, recently watched keep the
    /// database's own order, and any other type is looked up by category name and sorted by name.
    /// </summary>
    public List<StreamSource> GetItemsForCategory(CategoryItem categoryItem)
    {
        if (categoryItem.ItemType == CategoryItemType.Favorite)
        {
            return AceDatabase.GetFavorites()
                .OrderBy(s => s.Name)
                .ToList();
        }
        
        if (categoryItem.ItemType == CategoryItemType.LastSeen)
        {
            return AceDatabase.GetRecentlyWatched().ToList();
        }
        
        return AceDatabase.GetStreamSourcesByCategory(categoryItem.Name)
            .OrderBy(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Builds a fresh category view model and navigates to it; a failure shows an error toast, and
    /// IsBusy is cleared either way.
    /// </summary>
    public async Task ShowCategory(CategoryItem categoryItem)
    {
        IsBusy = true;

        try
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var categoryViewModel = Locator.Current.Resolve<CategoryViewModel>();
                categoryViewModel.CategoryName = categoryItem.Name;
                categoryViewModel.CategoryItemType = categoryItem.ItemType;

                var items = GetItemsForCategory(categoryItem);
                
                items.ForEach(it =>
                {
                    // Passes the bundled app icon to EnsureIconUrl for each item before the items
                    // are added to the view model.
                    it.EnsureIconUrl("avares://AceServe/Assets/Icon.png");
                });
                
                foreach (var item in items)
                {
                    categoryViewModel.Items.Add(item);
                }

                var view = new CategoryView { DataContext = categoryViewModel };
                await MainViewModel.NavigationManager.NavigateToAsync(view);
            });
        }
        catch (Exception e)
        {
            MainViewModel.ShowError("Failed to show category:\n" + e.Message, "Error", 8);
        }
        finally
        {
            IsBusy = false;
        }         
    }
}
