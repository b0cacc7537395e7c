using Avalonia;
using Avalonia.Controls;

namespace ICE;

/// <summary>
/// An icon that the button shows as its content.
/// </summary>
public class ButtonAssist
{
    public static readonly AttachedProperty<object?> IconProperty =
        AvaloniaProperty.RegisterAttached<ButtonAssist, Button, object?>("Icon");

    static ButtonAssist() => IconProperty.Changed.AddClassHandler<Button>((button, e) => button.Content = e.NewValue);

    public static object? GetIcon(Button button) => button.GetValue(IconProperty);
    public static void SetIcon(Button button, object? value) => button.SetValue(IconProperty, value);
}

/// <summary>
/// FocusOnLoad: the element takes the focus once it is loaded.
/// </summary>
public class ElementAssist
{
    public static readonly AttachedProperty<bool> FocusOnLoadProperty =
        AvaloniaProperty.RegisterAttached<ElementAssist, Control, bool>("FocusOnLoad");

    static ElementAssist() => FocusOnLoadProperty.Changed.AddClassHandler<Control>((control, e) =>
    {
        if (e.NewValue is true)
            control.Loaded += (_, _) => control.Focus();
    });

    public static bool GetFocusOnLoad(Control control) => control.GetValue(FocusOnLoadProperty);
    public static void SetFocusOnLoad(Control control, bool value) => control.SetValue(FocusOnLoadProperty, value);
}

/// <summary>
/// Label: the text box shows it as its floating label.
/// </summary>
public class ControlAssist
{
    public static readonly AttachedProperty<string?> LabelProperty =
        AvaloniaProperty.RegisterAttached<ControlAssist, TextBox, string?>("Label");

    static ControlAssist() => LabelProperty.Changed.AddClassHandler<TextBox>((textBox, e) =>
    {
        textBox.Watermark = e.NewValue as string;
        textBox.UseFloatingWatermark = true;
    });

    public static string? GetLabel(TextBox textBox) => textBox.GetValue(LabelProperty);
    public static void SetLabel(TextBox textBox, string? value) => textBox.SetValue(LabelProperty, value);
}
