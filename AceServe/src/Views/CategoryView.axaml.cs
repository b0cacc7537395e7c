/*
 * Code-behind for an Avalonia user control; its constructor only builds the markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using AceServe.ViewModels;
using AceServe.Services;
using AceServe.Services.Model;
using AceServe.Controls;
using ReactiveUI;

namespace AceServe.Views;

public partial class CategoryView : UserControl
{
    public CategoryView()
    {
        // Must run first, since controls named in the markup do not exist before this call.
        InitializeComponent();
    }
}
