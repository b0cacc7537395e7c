using Avalonia;
using Avalonia.Controls;

namespace ICE;

/// <summary>
/// Opens the app's dialogs in its DialogHost; the app opens none yet.
/// </summary>
public class DialogManager
{
}

public class DialogHost : Panel
{
    public static readonly StyledProperty<DialogManager?> ManagerProperty =
        AvaloniaProperty.Register<DialogHost, DialogManager?>(nameof(Manager));

    public DialogManager? Manager
    {
        get => GetValue(ManagerProperty);
        set => SetValue(ManagerProperty, value);
    }
}
