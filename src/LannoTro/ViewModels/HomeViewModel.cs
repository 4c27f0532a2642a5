/*
 * Defines the home screen's view model, whose construction only writes a verbose UI trace entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;

namespace LannoTro.ViewModels;

public class HomeViewModel : ObservableObject
{
    private const string LogCtx = nameof(HomeViewModel);

    public HomeViewModel()
    {
        Tracer.Log(LogLevel.Verbose, LogCategory.UI, LogCtx, "Ctor");
    }
}
