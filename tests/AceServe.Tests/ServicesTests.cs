using AceServe.Services;
using AceServe.Services.Converters;
using AceServe.Services.Model;

namespace AceServe.Tests;

public class ServicesTests : IDisposable
{
    private readonly AceDatabase _db = new(Path.Combine(TestEnvironment.Dir, Guid.NewGuid() + ".db"));

    public void Dispose() => _db.Dispose();

    private PlayListManager Manager() => new(_db, new Services.Loaders.AceListLoader("127.0.0.1", 6878));

    private StreamSource Add(string name, string category = "News", string url = "")
    {
        var source = new StreamSource { Name = name, Category = category, SourceType = "acestream", Url = url };
        _db.StreamSources.Insert(source);
        return source;
    }

    [Fact]
    public async Task LoadPlayLists_StoresTheBestStreamPerName_AndReloadsOnlyWhenForced()
    {
        TestEnvironment.ServeCatalogue();
        // The first load into an empty table fills it and returns true.
        Assert.True(await Manager().LoadPlayLists());

        var streams = _db.StreamSources.FindAll().ToList();
        // Only one BBC One is stored; its URL is the engine's getstream address with the infohash,
        // and its icon comes from the embedded icon list.
        var bbc = Assert.Single(streams, s => s.Name == "BBC One");
        Assert.Equal("http://127.0.0.1:6878/ace/getstream?infohash=a1b2c3d4e5f60718293a4b5c6d7e8f9011223344", bbc.Url);
        Assert.Equal("Entertainment", bbc.Category);
        Assert.Equal("http://epg.one/img2/bbc-one.png", bbc.IconUrl);
        Assert.Equal("Music", Assert.Single(streams, s => s.Name == "MTV").Category);
        // Mystery TV is filed under Unknown, and Dead Channel is not stored at all.
        Assert.Equal("Unknown", Assert.Single(streams, s => s.Name == "Mystery TV").Category);
        Assert.DoesNotContain(streams, s => s.Name == "Dead Channel");
        Assert.All(streams, s => Assert.Equal("acestream", s.SourceType));
        Assert.Equal(11, streams.Count);

        // A user stream is added so that the forced reload below can be seen to keep it.
        _db.StreamSources.Insert(new StreamSource { Name = "Own", SourceType = "user" });
        TestEnvironment.ServeCatalogue("[{\"name\": \"Only\", \"infohash\": \"x\", \"availability\": 1, \"categories\": [\"news\"]}]");
        // With streams already stored, an unforced load returns false and changes nothing: the 11
        // catalogue streams plus Own make 12.
        Assert.False(await Manager().LoadPlayLists());
        Assert.Equal(12, _db.StreamSources.Count());

        // With force, the acestream entries are replaced by the new catalogue's single stream,
        // while the user's stream is kept.
        Assert.True(await Manager().LoadPlayLists(force: true));
        Assert.Equal(["Only", "Own"], _db.StreamSources.FindAll().Select(s => s.Name).Order());
        // Restores the usual catalogue for other tests.
        TestEnvironment.ServeCatalogue();
    }

    [Fact]
    public void Favorites_KeepOneEntryPerStream_AndSkipStreamsThatAreGone()
    {
        var news = Add("News 1");
        var gone = Add("Gone");

        _db.AddFavorite(news);
        // Adding the same stream twice keeps one entry; with Gone, that makes two favourites in
        // all.
        _db.AddFavorite(news);
        _db.AddFavorite(gone);
        Assert.True(_db.IsFavorite(news));
        Assert.Equal(2, _db.Favorites.Count());

        // After Gone's stream row is deleted, GetFavorites lists only the favourites whose stream
        // still exists.
        _db.StreamSources.DeleteMany(s => s.Name == "Gone");
        Assert.Equal(["News 1"], _db.GetFavorites().Select(s => s.Name));

        _db.RemoveFavorite(news);
        Assert.False(_db.IsFavorite(news));
    }

    [Fact]
    public void RecentlyWatched_KeepsOneEntryPerStream_AndTheFiftyNewest_NewestFirst()
    {
        var first = Add("First");
        _db.AddRecentlyWatched(first);
        // A repeated add of the same stream leaves a single history entry.
        _db.AddRecentlyWatched(first);
        Assert.Single(_db.GetRecentlyWatched());

        // 55 more entries on top of First make 56, trimmed to the 50 newest: Stream 54 down to
        // Stream 5, newest first, while First and Streams 0 to 4 fall out.
        for (var i = 0; i < 55; i++)
            _db.AddRecentlyWatched(Add($"Stream {i}"));
        Assert.Equal(50, _db.RecentlyWatched.Count());
        Assert.Equal(Enumerable.Range(5, 50).Reverse().Select(i => $"Stream {i}"), _db.GetRecentlyWatched().Select(s => s.Name));
    }

    [Fact]
    public void Categories_CountTheirStreams_AndListThem()
    {
        Add("A");
        Add("B");
        Add("C", "Sport");
        // D has an empty category, so it appears in no category and is left out of the list.
        Add("D", "");

        var categories = _db.GetCategories().OrderBy(c => c.Name).ToList();
        Assert.Equal(["News", "Sport"], categories.Select(c => c.Name));
        Assert.Equal([2, 1], categories.Select(c => c.StreamCount));
        Assert.All(categories, c => Assert.Equal(CategoryItemType.Category, c.ItemType));
        // Sorted before comparing, so only which streams belong to News is checked, not their
        // order.
        Assert.Equal(["A", "B"], _db.GetStreamSourcesByCategory("News").Select(s => s.Name).Order());
    }

    [Fact]
    public void PrettyConverter_TidiesNamesAndCategories()
    {
        // Bracketed and parenthesised tags after the name are dropped, but a name that is nothing
        // but a tag is kept as given.
        Assert.Equal("Sport 1", PrettyConverter.PrettyChannelName("Sport 1 [RU] (EN)"));
        Assert.Equal("[RU]", PrettyConverter.PrettyChannelName("[RU]"));
        // us is upper-cased whole, while NEWS_sport is split at the underscore and each word is
        // capitalised.
        Assert.Equal("US", PrettyConverter.PrettyCategoryName("us"));
        Assert.Equal("News Sport", PrettyConverter.PrettyCategoryName("NEWS_sport"));
    }

    [Fact]
    public void PrettyChannelIcons_ReadsTheEmbeddedList_IgnoringCase()
    {
        // The lookup ignores case, so EURONEWS finds the Euronews icon; a name missing from the
        // list gives null.
        Assert.Equal("http://epg.one/img2/euronews.png", PrettyChannelIcons.Instance.GetIconUrl("EURONEWS"));
        Assert.Null(PrettyChannelIcons.Instance.GetIconUrl("No Such Channel"));
    }
}
