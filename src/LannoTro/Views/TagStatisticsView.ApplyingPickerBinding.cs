/*
 * Creates a MAUI binding to the view model's IsApplyingPicker flag for this page.
 */
using Microsoft.Maui.Controls;
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class TagStatisticsView : AppContentPage
{
    internal static BindingBase CreateIsApplyingPickerBinding()
    {
        // The path is resolved against the target's BindingContext, since no Source is set.
        return new Binding(nameof(TagStatisticsViewModel.IsApplyingPicker));
    }
}
