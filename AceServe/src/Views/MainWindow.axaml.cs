/*
 * Lets Escape act as a back command: releasing it resolves the navigation manager from the
 * container and goes back only when going back is possible.
 */
using AceServe.ViewModels;
using Autofac;
using Avalonia.Input;
using ICE;

namespace AceServe.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    void Window_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            var nav = Locator.Current.Resolve<NavigationManager>();

            if (nav.CanGoBack)
            {
                nav.BackAsync();
            }
        }
    }
}
