using LannoTro.Controls;

namespace LannoTro.Views;

public partial class TrendsStatisticsView : AppContentPage
{
    internal static global::Microsoft.Maui.Controls.BindingBase ShowCompactPillsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.ShowCompactPills = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.ShowCompactPills, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "ShowCompactPills") });
        g.Converter = (extension.Converter!);
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase DaySelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDaySelected = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDaySelected, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDaySelected") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase DaySelectedSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDaySelected = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDaySelected, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDaySelected") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase BusyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsBusy = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsBusy, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsBusy") });
        g.Converter = (extension.Converter!);
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase OpenPickerCommandBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Windows.Input.ICommand>(getter: static source => ((global::System.Windows.Input.ICommand)source.OpenPickerCommand, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "OpenPickerCommand") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PeriodLabelBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>((source, value) => { source.PeriodLabel = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>(getter: static source => (source.PeriodLabel, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PeriodLabel") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase DataReadyConvertedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDataReady = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDataReady, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDataReady") });
        g.Converter = (extension.Converter!);
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase DataReadyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDataReady = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDataReady, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDataReady") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PickerOpenBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsPickerOpen = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsPickerOpen, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsPickerOpen") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PickerTitleBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>((source, value) => { source.PickerTitle = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>(getter: static source => (source.PickerTitle, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerTitle") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase YearSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsYearSelected = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsYearSelected, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsYearSelected") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableYearsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => ((global::System.Collections.Generic.List<int>)source.AvailableYears, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableYears") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PickerYearBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerYear = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerYear, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerYear") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase QuarterSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsQuarterSelected = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsQuarterSelected, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsQuarterSelected") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableYearsSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => ((global::System.Collections.Generic.List<int>)source.AvailableYears, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableYears") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PickerYearSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerYear = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerYear, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerYear") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableQuartersBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => ((global::System.Collections.Generic.List<int>)source.AvailableQuarters, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableQuarters") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase PickerQuarterBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerQuarter = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerQuarter, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerQuarter") });
        return g;
    }
    internal static global::Microsoft.Maui.Controls.BindingBase MonthSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var b = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsMonthSelected = value; });
        var g = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsMonthSelected, true), setter: b, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsMonthSelected") });
        return g;
    }
}
