/*
 * Tests the ICE library's navigation history, toast host, async image and uniform-column list,
 * each on objects the test creates itself. The Avalonia tests show a window first, so that layout
 * runs and the visual tree exists. They then poll the tree through TestEnvironment.Until until the
 * expected elements appear or leave. Toasts finds the shown toasts by their Toast style class.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ICE;

namespace AceServe.Tests;

public class IceTests
{
    [Fact]
    public async Task Navigation_KeepsSkipsAndClearsHistory()
    {
        var nav = new NavigationManager();
        await nav.NavigateToAsync("home");
        await nav.NavigateToAsync("list");
        // Skip drops list, the page being left, from the history: back from item goes to search,
        // then straight to home.
        await nav.NavigateToAsync("search", NavigationMode.Skip);
        await nav.NavigateToAsync("item");
        Assert.True(nav.CanGoBack);

        await nav.BackAsync();
        Assert.Equal("search", nav.CurrentPage);
        await nav.BackAsync();
        Assert.Equal("home", nav.CurrentPage);
        // Home is the first page and has no history left.
        Assert.False(nav.CanGoBack);

        await nav.NavigateToAsync("list");
        // Clear empties the history, so BackAsync on start has nowhere to go and leaves the page
        // as it is.
        await nav.NavigateToAsync("start", NavigationMode.Clear);
        Assert.False(nav.CanGoBack);
        await nav.BackAsync();
        Assert.Equal("start", nav.CurrentPage);
    }

    private static List<Border> Toasts(Control host) =>
        host.GetVisualDescendants().OfType<Border>().Where(b => b.Classes.Contains("Toast")).ToList();

    [AvaloniaFact]
    public async Task Toasts_ShowKindTitleAndText_AndLeaveAfterDelayOrOnClick()
    {
        var manager = new ToastManager();
        var host = new ToastHost { Manager = manager };
        var window = new Avalonia.Controls.Window { Content = host, Width = 400, Height = 400 };
        window.Show();

        // The success toast's delay is 0.3, so it leaves on its own; the error toast's delay of 60
        // is long enough that only DismissOnClick can remove it during the test.
        manager.CreateToast("Saved").WithContent("All done").OnBottomCenter().WithDelay(0.3).ShowSuccess();
        manager.CreateToast("Broken").WithContent("Try again").DismissOnClick().WithDelay(60).ShowError();
        await TestEnvironment.Until(() => Toasts(host).Count == 2);
        var success = Toasts(host).Single(t => t.Classes.Contains("Success"));
        // The success toast's text blocks hold the title first, then the content.
        Assert.Equal(["Saved", "All done"], success.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

        await TestEnvironment.Until(() => Toasts(host).Count == 1);
        var error = Assert.Single(Toasts(host));
        Assert.Contains("Error", error.Classes);

        // Clicking the error toast removes it, since it was made with DismissOnClick.
        await TestEnvironment.Press(error);
        await TestEnvironment.Until(() => Toasts(host).Count == 0);
    }

    [AvaloniaFact]
    public async Task AsyncImage_LoadsAnAsset_AndFailsOnABadUrl()
    {
        var image = new AsyncImage { Source = "avares://AceServe/Assets/Icon.png" };
        // Nothing is expected to answer this address, so this image should end Failed with no
        // Source.
        var broken = new AsyncImage { Source = "http://127.0.0.1:9/none.png" };

        // Both loads run at the same time; the wait ends only when each has reached its final
        // state.
        await TestEnvironment.Until(() => image.State == AsyncImageState.Loaded && broken.State == AsyncImageState.Failed);
        Assert.NotNull(((Image)image.Child!).Source);
        Assert.Null(((Image)broken.Child!).Source);
    }

    [AvaloniaFact]
    public void UniformList_PlacesItemsInItsColumns()
    {
        // Five items in three columns: indexes 0 to 2 fill the first row, and 3 and 4 start the
        // second row at the first column again.
        var list = new UniformList { Columns = 3, ItemsSource = Enumerable.Range(0, 5), Height = 100 };
        var window = new Avalonia.Controls.Window { Content = list, Width = 300, Height = 100 };
        window.Show();

        var boxes = Enumerable.Range(0, 5).Select(i => list.ContainerFromIndex(i)!.Bounds).ToList();
        Assert.Equal(3, boxes.Select(b => b.X).Distinct().Count());
        Assert.Equal(boxes[0].Y, boxes[2].Y);
        Assert.True(boxes[3].Y > boxes[0].Y);
        Assert.Equal(boxes[0].X, boxes[3].X);
        // The list holds its items inside a single ScrollViewer.
        Assert.NotNull(list.GetVisualDescendants().OfType<ScrollViewer>().SingleOrDefault());
    }
}
