using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ICE;

/// <summary>
/// Holds the page on show and the pages to go back to.
/// </summary>
public class NavigationManager : INotifyPropertyChanged
{
    private readonly Stack<object> _history = new();
    private object? _currentPage;

    public event PropertyChangedEventHandler? PropertyChanged;

    public object? CurrentPage
    {
        get => _currentPage;
        private set
        {
            _currentPage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanGoBack)));
        }
    }

    public bool CanGoBack => _history.Count > 0;

    /// <summary>
    /// Normal keeps the current page to go back to, Clear forgets every page, Skip leaves the
    /// current page out of the history.
    /// </summary>
    public Task NavigateToAsync(object page, NavigationMode mode = NavigationMode.Normal)
    {
        if (mode == NavigationMode.Clear)
            _history.Clear();
        else if (mode == NavigationMode.Normal && _currentPage is not null)
            _history.Push(_currentPage);
        CurrentPage = page;
        return Task.CompletedTask;
    }

    public Task BackAsync()
    {
        if (_history.Count > 0)
            CurrentPage = _history.Pop();
        return Task.CompletedTask;
    }
}
