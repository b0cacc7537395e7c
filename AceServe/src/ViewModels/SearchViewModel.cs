/*
 * Searches stream sources by name as the user types. Changes to SearchText are throttled to 300 ms
 * and trimmed. A value is dropped when it matches the previous one, ignoring case. What remains
 * goes to PerformSearch on the main thread, which rebuilds Items.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using AceServe.Services;
using AceServe.Services.Extensions;
using AceServe.Services.Model;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace AceServe.ViewModels;

public partial class SearchViewModel : BaseStreamSourcesViewModel
{
    [Reactive] private string searchText;
    private object _lock;

    public SearchViewModel(MainViewModel mainViewModel, IPlayerLauncher playerLauncher, AceDatabase aceDatabase) : base(mainViewModel, playerLauncher, aceDatabase)
    {
        searchText = string.Empty;
        _lock = new object();

        this.WhenAnyValue(x => x.SearchText)
            .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
            .Select(s => s?.Trim() ?? string.Empty)
            .DistinctUntilChanged(StringComparer.OrdinalIgnoreCase)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(PerformSearch);
    }

    /// <summary>
    /// Clears the results first, so blank text leaves an empty list. Keeps names containing the
    /// text, sorted by name, then keeps the first source per URL, or per name when the URL is
    /// empty, compared ignoring case; for example, two entries sharing one URL appear once.
    /// </summary>
    private void PerformSearch(string text)
    {
        lock (_lock)
        {
            Items.Clear();
            
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            var query = AceDatabase.StreamSources.Query();

            var items = query.Where(x => x.Name.Contains(text))
                .ToList()
                .Select(it => it.EnsureIconUrl("avares://AceServe/Assets/Icon.png"))
                .OrderBy(s => s.Name)
                .GroupBy(p => string.IsNullOrEmpty(p.Url) ? p.Name : p.Url, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

            items
                .ForEach(it => Items.Add(it));
        }
    }
}
