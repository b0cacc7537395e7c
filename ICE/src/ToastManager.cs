using System;
using System.Collections.ObjectModel;
using Avalonia.Threading;

namespace ICE;

public class Toast
{
    public string Title { get; init; } = string.Empty;
    public string? Content { get; set; }
    public Notification Kind { get; set; }
    public ToastPosition Position { get; set; }
    public double Delay { get; set; }
    public bool DismissOnClick { get; set; }
}

/// <summary>
/// The toasts on show; each leaves after its delay in seconds, or when dismissed.
/// </summary>
public class ToastManager
{
    public ObservableCollection<Toast> Toasts { get; } = [];

    public ToastBuilder CreateToast(string title) => new(this, new Toast { Title = title });

    public void Show(Toast toast)
    {
        Toasts.Add(toast);
        if (toast.Delay > 0)
            DispatcherTimer.RunOnce(() => Dismiss(toast), TimeSpan.FromSeconds(toast.Delay));
    }

    public void Dismiss(Toast toast) => Toasts.Remove(toast);
}

public class ToastBuilder(ToastManager manager, Toast toast)
{
    public ToastBuilder WithContent(string content) { toast.Content = content; return this; }
    public ToastBuilder DismissOnClick() { toast.DismissOnClick = true; return this; }
    public ToastBuilder OnBottomCenter() { toast.Position = ToastPosition.BottomCenter; return this; }
    public ToastBuilder WithDelay(double seconds) { toast.Delay = seconds; return this; }
    public void ShowSuccess() => Show(Notification.Success);
    public void ShowWarning() => Show(Notification.Warning);
    public void ShowError() => Show(Notification.Error);

    private void Show(Notification kind)
    {
        toast.Kind = kind;
        manager.Show(toast);
    }
}
