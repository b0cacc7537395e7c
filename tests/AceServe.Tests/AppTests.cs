/*
 * Drives the app end to end through the MainViewModel taken from Locator. Each test reads the
 * current page from NavigationManager.CurrentPage and that page's view model from its DataContext.
 * Several things persist from test to test: one static MainWindow, AceDatabase.Instance and the
 * static collections on StandIn.Device, which record the intents, notifications and toasts the app
 * hands the device. StartAsync and BrowseAsync bring every scenario to a known page first: they
 * start the engine, then empty the database tables and choose the catalogue served. After each
 * action a test awaits TestEnvironment.Until on a condition, and only then asserts.
 */
using AceServe.Controls;
using AceServe.Droid.Engine;
using AceServe.Droid.Services;
using AceServe.Services;
using AceServe.Services.Model;
using AceServe.ViewModels;
using AceServe.Views;
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using ICE;
using ReactiveUI;
using StandIn;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AceServe.Tests;

/// <summary>
/// The jobs run through App as MainActivity starts it, with the engine stand-in really running.
/// </summary>
public class AppTests
{
    private static MainViewModel Main => Locator.Current.Resolve<MainViewModel>();
    private static AceDatabase Db => AceDatabase.Instance;
    private static object? Page => Main.NavigationManager.CurrentPage;
    /// <summary>
    /// Assumes the current page is a Control whose DataContext is a T, so a null page or a page of
    /// another type throws here rather than giving null.
    /// </summary>
    private static T ViewModel<T>() => (T)((Control)Page!).DataContext!;
    /// <summary>
    /// Static, so the same window serves every test in the class; the single-view test closes it
    /// and sets it back to null, which makes the next ShowWindow build a new one.
    /// </summary>
    private static MainWindow? _window;

    /// <summary>
    /// The window is shown once; later calls pick the first page again, as it does on showing.
    /// </summary>
    private static async Task ShowWindow()
    {
        // CheckEngineAndStart is awaited only for a window kept from an earlier call; a window
        // made here for the first time is left to choose its page when it is shown.
        if (_window is not null)
            await Main.CheckEngineAndStart();
        _window ??= new MainWindow { DataContext = Main };
        _window.Show();
    }

    private static async Task<HomeViewModel> StartAsync()
    {
        await ShowWindow();
        // Starts the engine whatever page ShowWindow chose, then waits for HomeView before reading
        // its view model.
        await Main.StartAceServeCommand();
        await TestEnvironment.Until(() => Page is HomeView);
        return ViewModel<HomeViewModel>();
    }

    private static async Task<PlalistViewModel> BrowseAsync(string? catalogue = null)
    {
        var home = await StartAsync();
        // Emptying the three collections keeps streams, favourites and history from earlier tests
        // out of the counts and lists the tests check; ServeCatalogue then sets what the next
        // browse downloads.
        Db.StreamSources.DeleteAll();
        Db.Favorites.DeleteAll();
        Db.RecentlyWatched.DeleteAll();
        TestEnvironment.ServeCatalogue(catalogue);
        await home.BrowsePlayListCommand();
        await TestEnvironment.Until(() => !home.IsBusy);
        // A null result means browsing did not reach PlalistView, as with an empty catalogue; the
        // null! lets that test assert Assert.Null on it.
        return Page is PlalistView ? ViewModel<PlalistViewModel>() : null!;
    }

    /// <summary>
    /// Single throws unless exactly one ItemBorder on the current page is bound to a StreamSource
    /// with that name, so a duplicated or missing tile fails the test here.
    /// </summary>
    private static Border Tile(string name) => ((Control)Page!).GetVisualDescendants().OfType<Border>()
        .Single(b => b.Name == "ItemBorder" && b.DataContext is StreamSource s && s.Name == name);

    [AvaloniaFact]
    public async Task StartAndStop_SwitchPagesWithTheEngine_AndAQuickRestartKeepsTheNewEngine()
    {
        // Stopping first makes ShowWindow land on NotStartedView whatever an earlier test left
        // running.
        await Main.StopAceServeCommand();
        await ShowWindow();
        await TestEnvironment.Until(() => Page is NotStartedView);

        await ViewModel<NotStartedViewModel>().StartCommand();
        await TestEnvironment.Until(() => Page is HomeView);
        using var http = new HttpClient();
        string? version = null;
        // Polls the engine's web API up to 50 times, 100 ms apart (about five seconds);
        // ContinueWith turns a failed request into null, so the loop tries again instead of
        // throwing.
        for (var i = 0; i < 50 && version is null; i++)
        {
            await Task.Delay(100);
            version = await http.GetStringAsync("http://127.0.0.1:6878/webui/api/service?method=get_version")
                .ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : null);
        }
        Assert.Contains("3.2.3-standin", version);
        // The running engine's foreground notification must carry exactly one action, titled STOP.
        Assert.Equal("STOP", Device.Notifications[NotificationHelper.NotificationId].Actions.Single().Title);

        // Stopped and started again at once: neither the rest of the stop (which waits up to five
        // seconds) nor the stopped engine's exit, handled only after the start, touch the new engine,
        // its listener or its notification.
        var held = new HeldEvents();
        // Events marshalled through this object now wait in held's queue until Release, so the old
        // engine's exit is delivered only after StartAceServeCommand has returned.
        Python.Current!.SynchronizingObject = held;
        await Main.StopAceServeCommand();
        await Main.StartAceServeCommand();
        held.Release();
        // 5.5 s outlasts the five-second wait in the stop, so any late step of the first stop has
        // already run when the asserts check the engine, notification and listener.
        await Task.Delay(5500);
        Assert.True(Main.EngineManager.IsRunning);
        Assert.True(Device.Notifications.ContainsKey(NotificationHelper.NotificationId));
        // A successful connect shows the new engine's RPC listener on Rpc.Port is still open.
        using (var rpc = new System.Net.Sockets.TcpClient())
            await rpc.ConnectAsync("127.0.0.1", Rpc.Port);

        await ViewModel<HomeViewModel>().StopCommand();
        await TestEnvironment.Until(() => Page is NotStartedView);
        Assert.False(Main.EngineManager.IsRunning);
        // Once the engine is stopped, nothing answers on port 6878, so the playlist request fails
        // with HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => http.GetStringAsync("http://127.0.0.1:6878/pl.m3u"));
    }

    /// <summary>
    /// Holds back the events marshalled to it until Release runs them.
    /// </summary>
    private class HeldEvents : System.ComponentModel.ISynchronizeInvoke
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<(Delegate Method, object?[]? Args)> _held = new();
        /// <summary>
        /// Always true, so callers that honour ISynchronizeInvoke go through BeginInvoke instead of
        /// running the event on their own thread.
        /// </summary>
        public bool InvokeRequired => true;
        public IAsyncResult BeginInvoke(Delegate method, object?[]? args)
        {
            _held.Enqueue((method, args));
            // The queued call has not run yet, yet a finished task is returned; EndInvoke likewise
            // gives null without waiting.
            return Task.CompletedTask;
        }
        public object? EndInvoke(IAsyncResult result) => null;
        /// <summary>
        /// Synchronous Invoke runs at once, so only BeginInvoke calls are held back.
        /// </summary>
        public object? Invoke(Delegate method, object?[]? args) => method.DynamicInvoke(args);
        public void Release()
        {
            // Runs the held calls in the order they arrived; the loop also runs any call queued
            // while the release is going on.
            while (_held.TryDequeue(out var e))
                e.Method.DynamicInvoke(e.Args);
        }
    }

    /// <summary>
    /// A single-view lifetime such as Avalonia.Android hands the app; Avalonia lets no class implement
    /// it at compile time, so it is made at run time.
    /// </summary>
    public class SingleViewLifetime : DispatchProxy
    {
        /// <summary>
        /// Holds what the app assigns to the lifetime's MainView, so the test can read it back
        /// after the cast.
        /// </summary>
        public Control? MainView;

        /// <summary>
        /// The proxy forwards every interface call here: set_MainView stores its argument, and any
        /// other call, including the getter, returns the stored MainView.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == "set_MainView" ? MainView = (Control?)args![0] : MainView;
    }

    [AvaloniaFact]
    public async Task App_OnASingleViewLifetime_ShowsMainView_OnTheStartPage()
    {
        await Main.StopAceServeCommand();
        // Closes the shared window and clears _window, so the single-view MainView is the only
        // view bound to Main and a later ShowWindow builds a fresh window.
        if (_window is not null)
        {
            _window.DataContext = null;
            _window.Close();
            _window = null;
        }
        var lifetime = DispatchProxy.Create<ISingleViewApplicationLifetime, SingleViewLifetime>();
        // With a single-view lifetime, OnFrameworkInitializationCompleted is expected to set
        // MainView to a MainView bound to the same MainViewModel.
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();

        var view = Assert.IsType<MainView>(((SingleViewLifetime)lifetime).MainView);
        Assert.Same(Main, view.DataContext);
        // Hosting the view in a plain window gives it layout and a visual tree, so its pages can
        // be found among its descendants.
        var host = new Avalonia.Controls.Window { Content = view };
        host.Show();
        await TestEnvironment.Until(() => Page is NotStartedView && view.GetVisualDescendants().Contains((Visual)Page));
        view.DataContext = null;
        host.Close();
    }

    [AvaloniaFact]
    public async Task Home_PlayWithoutAnId_ShowsTheError_AndCopyPutsThePlaylistUrlOnTheClipboard()
    {
        await StartAsync();
        // Cleared so the Any checks below can match only toasts raised by this test.
        Main.ToastManager.Toasts.Clear();
        var home = (Control)Page!;
        // No content ID has been entered, so Play must raise the Invalid content ID error toast.
        await TestEnvironment.Press(home.FindControl<Button>("PlayButton")!);
        await TestEnvironment.Until(() => Main.ToastManager.Toasts.Any(t => t.Content == "Invalid content ID" && t.Kind == Notification.Error));

        await TestEnvironment.Press(home.FindControl<Button>("LinkButton")!);
        await TestEnvironment.Until(() => Main.ToastManager.Toasts.Any(t => t.Title == "URL Copied"));
        Assert.Equal("http://127.0.0.1:6878/pl.m3u", await TopLevel.GetTopLevel(home)!.Clipboard!.GetTextAsync());
    }

    [AvaloniaFact]
    public async Task Escape_GoesBackOnePage_AndDoesNothingOnTheFirst()
    {
        // Sends both the press and the release of Escape to the shared window, as one key tap.
        void Escape()
        {
            _window!.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
            _window.KeyRelease(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        }

        // BrowseAsync leaves the playlist page one step above HomeView, so one Escape must go back
        // there.
        Assert.NotNull(await BrowseAsync());
        Escape();
        await TestEnvironment.Until(() => Page is HomeView);

        Escape();
        // There is no event to wait for here, so a fixed 300 ms delay and an always-true Until
        // give a late navigation time to happen before the asserts show none did.
        await Task.Delay(300);
        await TestEnvironment.Until(() => true);
        Assert.IsType<HomeView>(Page);
        Assert.False(Main.NavigationManager.CanGoBack);
    }

    [AvaloniaFact]
    public async Task Browse_AnEmptyCatalogue_ShowsTheErrorAndStaysHome()
    {
        // The served catalogue is an empty JSON array, so browsing must stay home and raise the
        // Empty Playlist error.
        Assert.Null(await BrowseAsync("[]"));
        Assert.IsType<HomeView>(Page);
        Assert.Contains(Main.ToastManager.Toasts, t => t.Title == "Empty Playlist" && t.Kind == Notification.Error);
    }

    [AvaloniaFact]
    public async Task Browse_ListsTheCategoriesWithCounts_AndReloadReplacesThem()
    {
        var list = await BrowseAsync();
        // Eight categories in all: Favorites and Recently Watched come first, then the six from
        // the catalogue.
        await TestEnvironment.Until(() => list.Categories.Count == 8);
        Assert.Equal(["Favorites", "Recently Watched", "Documentaries", "Entertainment", "Music", "News", "Sport", "Unknown"],
            list.Categories.Select(c => c.Name));
        // Skips the two fixed entries and checks the stream counts of the six catalogue
        // categories, Documentaries through Unknown.
        Assert.Equal([2, 2, 2, 2, 2, 1], list.Categories.Skip(2).Select(c => c.StreamCount));
        // The playlist page lays out its categories in two columns.
        Assert.Equal(2, ((Control)Page!).GetVisualDescendants().OfType<UniformList>().Single().Columns);

        // A one-stream catalogue whose lowercase category jazz comes back as Jazz, so the reload
        // must replace the six old categories, leaving three in all.
        TestEnvironment.ServeCatalogue("[{\"name\": \"Solo\", \"infohash\": \"x\", \"availability\": 1, \"categories\": [\"jazz\"]}]");
        await list.ReloadCategoriesCommand();
        await TestEnvironment.Until(() => list.Categories.Count == 3);
        Assert.Equal("Jazz", list.Categories[2].Name);
        // Restores the usual catalogue for the tests that follow.
        TestEnvironment.ServeCatalogue();
    }

    [AvaloniaFact]
    public async Task Categories_YieldTheirStreams()
    {
        var list = await BrowseAsync();
        await TestEnvironment.Until(() => list.Categories.Count == 8);
        var euronews = Db.StreamSources.FindOne(s => s.Name == "Euronews");
        // Categories[0] is Favorites and Categories[1] is Recently Watched, so each must yield
        // only the stream just added to it.
        Db.AddFavorite(euronews);
        Db.AddRecentlyWatched(Db.StreamSources.FindOne(s => s.Name == "MTV"));

        Assert.Equal(["Euronews"], list.GetItemsForCategory(list.Categories[0]).Select(s => s.Name));
        Assert.Equal(["MTV"], list.GetItemsForCategory(list.Categories[1]).Select(s => s.Name));

        await list.ShowCategory(list.Categories.Single(c => c.Name == "Music"));
        await TestEnvironment.Until(() => Page is CategoryView);
        var category = ViewModel<CategoryViewModel>();
        Assert.Equal("Music", category.CategoryName);
        Assert.Equal(["MTV", "Music Box"], category.Items.Select(s => s.Name));
        Assert.Equal("avares://AceServe/Assets/Icon.png", category.Items[1].IconUrl);
    }

    [AvaloniaFact]
    public async Task Tiles_PlayOnATap_AndToggleTheFavouriteOnALongPress()
    {
        var list = await BrowseAsync();
        await TestEnvironment.Until(() => list.Categories.Count == 8);
        await list.ShowCategory(list.Categories.Single(c => c.Name == "Music"));
        await TestEnvironment.Until(() => Page is CategoryView);

        await TestEnvironment.Press(Tile("MTV"));
        var intent = Device.Activities.Last();
        Assert.Equal(Db.StreamSources.FindOne(s => s.Name == "MTV").Url, intent.Data!.ToString());
        Assert.Equal("video/*", intent.Type);
        Assert.Equal(["MTV"], Db.GetRecentlyWatched().Select(s => s.Name));

        // A 1400 ms hold counts as a long press, which adds Music Box to the favourites.
        await TestEnvironment.Press(Tile("Music Box"), holdMs: 1400);
        Assert.Equal(["Music Box"], Db.GetFavorites().Select(s => s.Name));

        await ViewModel<CategoryViewModel>().BackCommand();
        // Categories[0] is Favorites; a long press there removes Music Box, and the open page's
        // Items must drop it at once.
        await list.ShowCategory(list.Categories[0]);
        await TestEnvironment.Until(() => Page is CategoryView);
        var favorites = ViewModel<CategoryViewModel>();
        await TestEnvironment.Press(Tile("Music Box"), holdMs: 1400);
        Assert.Empty(favorites.Items);
        Assert.Empty(Db.GetFavorites());
    }

    [AvaloniaFact]
    public async Task Search_TrimsSortsAndDropsDuplicateUrls()
    {
        var list = await BrowseAsync();
        var bbcTwo = Db.StreamSources.FindOne(s => s.Name == "BBC Two");
        // Shares BBC Two's URL under another name, so the search must list that URL only once.
        Db.StreamSources.Insert(new StreamSource { Name = "BBC Two Again", Url = bbcTwo.Url, SourceType = "acestream" });
        await list.SearchCommand();
        await TestEnvironment.Until(() => Page is SearchView);
        var search = ViewModel<SearchViewModel>();

        // The leading and trailing spaces are trimmed and case is ignored; the results come sorted
        // by name, with the duplicate URL left out.
        search.SearchText = "  bbc ";
        await TestEnvironment.Until(() => search.Items.Count > 0);
        Assert.Equal(["BBC One", "BBC Two"], search.Items.Select(s => s.Name));

        search.Items.Clear();
        search.SearchText = "BBC";
        // The same words as the last query, differing only in spaces and case, must not trigger a
        // new search, so the cleared Items stay empty after 700 ms.
        await Task.Delay(700);
        await TestEnvironment.Until(() => true);
        Assert.Empty(search.Items);

        search.SearchText = "news";
        await TestEnvironment.Until(() => search.Items.Count == 2);
        // A query of only spaces empties the results.
        search.SearchText = " ";
        await TestEnvironment.Until(() => search.Items.Count == 0);
    }

    [AvaloniaFact]
    public async Task PressHelper_RunsOneCommandPerPressOrEnter_AndNoneAfterAMove_AndKeepsNoDroppedElement()
    {
        int shorts = 0, longs = 0;
        var target = new Border { Width = 100, Height = 100, Background = Avalonia.Media.Brushes.Gray };
        target.SetValue(PressHelper.ShortPressCommandProperty, ReactiveCommand.Create(() => { shorts++; }));
        target.SetValue(PressHelper.LongPressCommandProperty, ReactiveCommand.Create(() => { longs++; }));
        // The long-press threshold is 300 ms, so the 600 ms hold below counts as long and the
        // default quick press counts as short.
        PressHelper.SetLongPressDuration(target, 300);
        PressHelper.SetIsEnabled(target, true);
        var window = new Avalonia.Controls.Window { Content = target };
        window.Show();

        await TestEnvironment.Press(target);
        Assert.Equal((1, 0), (shorts, longs));
        await TestEnvironment.Press(target, holdMs: 600);
        Assert.Equal((1, 1), (shorts, longs));
        // A press that moves by 20 before release runs neither command.
        await TestEnvironment.Press(target, move: 20);
        Assert.Equal((1, 1), (shorts, longs));

        // Enter on the focused element runs the short-press command once.
        target.Focus();
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        window.KeyRelease(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        Assert.Equal((2, 1), (shorts, longs));

        // NoInlining keeps the tile local to Dropped, so no reference left in this method's frame
        // keeps it alive during the collection.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference Dropped()
        {
            var tile = new Border();
            PressHelper.SetIsEnabled(tile, true);
            return new WeakReference(tile);
        }
        var dropped = Dropped();
        // Collecting, waiting for finalizers and collecting again reclaims anything finalizers
        // freed; the tile must then be gone, which shows PressHelper keeps no strong reference to
        // elements it is enabled on.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(dropped.IsAlive);
    }
}
