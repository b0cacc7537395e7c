/*
 * Root for view models, giving ReactiveUI change notification through ReactiveObject.
 */
using ReactiveUI;

namespace AceServe.ViewModels;

public abstract class ViewModelBase : ReactiveObject
{
    protected ViewModelBase()
    {
    }
}
