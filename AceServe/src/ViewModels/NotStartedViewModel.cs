/*
 * Backs the not-started page: StartCommand raises IsBusy, asks the main view model to start the
 * engine, reports any escaping exception as an error toast, and always clears IsBusy.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI.SourceGenerators;

namespace AceServe.ViewModels;

public partial class NotStartedViewModel(MainViewModel mainViewModel) : ViewModelBase
{
    [Reactive] private MainViewModel MainViewModel { get; set; } = mainViewModel;
    [Reactive] public partial bool IsBusy { get; set; }

    public async Task StartCommand()
    {
        IsBusy = true;

        try
        {
            await MainViewModel.StartAceServeCommand();
        }
        catch (Exception e)
        {
            MainViewModel.ShowError(e.Message, "Failed to start Ace Serve");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
