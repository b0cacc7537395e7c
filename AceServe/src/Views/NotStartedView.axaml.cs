using Avalonia.Controls;

namespace AceServe.Views;

public partial class NotStartedView : UserControl
{
    public NotStartedView()
    {
        InitializeComponent();
    }
}
