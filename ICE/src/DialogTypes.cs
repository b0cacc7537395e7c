/*
 * Declares two independent enums: Notification kinds and DialogButtonStyle options.
 */
namespace ICE;

public enum Notification {
    Basic,
    Info,
    Success,
    Warning,
    Error
}

public enum DialogButtonStyle
{
    Primary,
    Secondary,
    Outline,
    Ghost,
    Destructive
}
