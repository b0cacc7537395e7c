/*
 * Search result items react to input: a tap, or Enter or Space, passes the item's StreamSource to
 * the view model's PlayAsync, and a context request passes it to AddRemoveToFavorites. Each
 * handler takes the item from the sender Border's DataContext.
 */
using Avalonia.Controls;
using Avalonia.Input;
using AceServe.Services.Model;
using AceServe.ViewModels;

namespace AceServe.Views;

public partial class SearchView : UserControl
{
    /// <summary>
    /// Null when DataContext is unset or not a SearchViewModel, so every handler below then does
    /// nothing.
    /// </summary>
    private SearchViewModel? ViewModel
        => DataContext as SearchViewModel;

    public SearchView()
    {
        InitializeComponent();
    }
    private async void ItemBorder_Tapped(object? sender, TappedEventArgs e)
    {
        if (sender is Border border &&
            border.DataContext is StreamSource item &&
            ViewModel is not null)
        {
            ViewModel.PlayAsync(item);
        }
    }

    private async void ItemBorder_KeyUp(object? sender, KeyEventArgs e)
    {
        // Other keys leave Handled unset, so they keep bubbling to parent controls.
        if (e.Key == Key.Enter || e.Key == Key.Space)
        {
            if (sender is Border border &&
                border.DataContext is StreamSource item &&
                ViewModel is not null)
            {
                ViewModel.PlayAsync(item);
                e.Handled = true;
            }
        }
    }

    private void ItemBorder_ContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (sender is Border border &&
            border.DataContext is StreamSource item &&
            ViewModel is not null)
        {
            ViewModel.AddRemoveToFavorites(item);
            // Marking the request handled stops it from bubbling to ancestor controls.
            e.Handled = true;
        }
    }
}
