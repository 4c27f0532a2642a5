using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LannoTro.Controls;

/// <summary>
/// One icon of the bottom tab bar. <see cref="ColorKey"/> names the brand colour pair
/// (ColorKey + "Light"/"Dark") the icon is drawn in.
/// </summary>
public partial class BottomTabItem : ObservableObject
{
    public string Icon { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string ColorKey { get; set; } = string.Empty;

    /// <summary>Shell route the icon opens.</summary>
    public string RouteKey { get; set; } = string.Empty;

    /// <summary>
    /// Only the [ObservableProperty] members raise change notifications. Changing HasBadge, Icon,
    /// Label and the other plain properties after binding does not update the view.
    /// </summary>
    public bool HasBadge { get; set; }

    public ICommand? Command { get; set; }

    /// <summary>
    /// The property bodies and their change notifications come from the MVVM toolkit source
    /// generator.
    /// </summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    /// <summary>The icon's navigation is running (the icon shows a spinner).</summary>
    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial bool IsTapEnabled { get; set; } = true;
}
