/*
 * Code-behind for a control that asks its view model to check the engine and start once the
 * control joins the visual tree.
 */
using Avalonia.Controls;
using AceServe.ViewModels;

namespace AceServe.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Null when DataContext is not a MainViewModel.
    /// </summary>
    private MainViewModel ViewModel => DataContext as MainViewModel;

    public MainView()
    {
        InitializeComponent();
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        ViewModel.CheckEngineAndStart();
    }
}
