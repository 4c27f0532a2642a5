using System.Windows.Input;

namespace LannoTro.ViewModels;

/// <summary>
/// These are separate enums, so results and upload layouts can't be mixed up.
/// </summary>
public enum ResultsViewMode { List, Grid }
public enum UploadFilesViewMode { List, Grid }

/// <summary>
/// Exposes the command driven by the page's default action button.
/// </summary>
public interface IDefaultActionViewModel
{
    ICommand DefaultActionCommand { get; }
}
