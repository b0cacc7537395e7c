/*
 * Category screen over the shared stream-source list. When its type is Favorite, an item removed
 * from favorites through this screen is dropped from the list at once; other category types keep
 * it.
 */
using AceServe.Services;
using AceServe.Services.Model;
using AceServe.Views;
using ReactiveUI.SourceGenerators;

namespace AceServe.ViewModels;

public partial class CategoryViewModel : BaseStreamSourcesViewModel
{
    [Reactive] private string categoryName = string.Empty;
    [Reactive] private CategoryItemType categoryItemType;

    public CategoryViewModel(MainViewModel mainViewModel,
                            IPlayerLauncher playerLauncher,
                            AceDatabase aceDatabase)
        : base(mainViewModel, playerLauncher, aceDatabase)
    {
        // The handler reads CategoryItemType when the event fires, not at construction, so a later
        // type change decides which removals apply.
        ItemRemovedFromFavorites += item =>
        {
            if (CategoryItemType == CategoryItemType.Favorite)
            {
                Items.Remove(item);
            }
        };
    }
}
