/*
 * Opens a playlist category when its tile is tapped or activated with Enter or Space. Both
 * handlers read the CategoryItem bound to the sending Border, set the view model busy, then ask it
 * to show that category.
 */
using Avalonia.Controls;
using Avalonia.Input;
using AceServe.Services.Model;
using AceServe.ViewModels;
using Avalonia.Interactivity;

namespace AceServe.Views;

public partial class PlalistView : UserControl
{
   /// <summary>
   /// Null when DataContext is unset or of another type, so both handlers then do nothing.
   /// </summary>
   private PlalistViewModel? ViewModel => DataContext as PlalistViewModel;

   public PlalistView()
   {
      InitializeComponent();
   }

   private async void CategoryBorder_Tapped(object? sender, TappedEventArgs e)
   {
      // Handle click event
      if (sender is Border border && border.DataContext is CategoryItem category)
         if (ViewModel != null)
            {
            ViewModel.IsBusy = true;
            ViewModel.ShowCategory( category);
            }
   }

   private async void CategoryBorder_KeyUp(object? sender, KeyEventArgs e)
   {
      // Handle key event - return
      if (e.Key == Key.Enter || e.Key == Key.Space)
      {
         if (sender is Border border && border.DataContext is CategoryItem category)
            if (ViewModel != null)
               {
               ViewModel.IsBusy = true;
               ViewModel.ShowCategory( category);
               // Only set once a category was shown, so other keys and unbound senders stay
               // unhandled.
               e.Handled = true;
               }
      }
   }
}
