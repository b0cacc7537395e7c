using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace ICE;

/// <summary>
/// Lays its items out in Columns equal columns and scrolls when they overflow.
/// </summary>
public class UniformList : ItemsControl
{
    public static readonly StyledProperty<int> ColumnsProperty =
        AvaloniaProperty.Register<UniformList, int>(nameof(Columns), 1);

    public int Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public UniformList()
    {
        ItemsPanel = new FuncTemplate<Panel?>(() => new UniformGrid { VerticalAlignment = VerticalAlignment.Top, [!UniformGrid.ColumnsProperty] = this[!ColumnsProperty] });
        Template = new FuncControlTemplate<UniformList>((list, scope) => new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Content = new ItemsPresenter { Name = "PART_ItemsPresenter", ItemsPanel = list.ItemsPanel, Margin = new Thickness(5) }
                .RegisterInNameScope(scope)
        });
    }

    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);
        container.Margin = new Thickness(5);
    }
}
