using System;

namespace ICE;

/// <summary>
/// The app's window; it takes the look of the theme's Window.
/// </summary>
public class Window : Avalonia.Controls.Window
{
    protected override Type StyleKeyOverride => typeof(Avalonia.Controls.Window);
}
