/*
 * Builds typed data bindings that connect controls on the trends statistics page to properties of
 * TrendsStatisticsViewModel, with one static factory for each bound property use. Each factory
 * receives the markup's BindingExtension and returns a new TypedBinding. Its getter reads the
 * property straight from the view model, its setter (where present) writes a control's value back,
 * and its single handler entry names the property, so a PropertyChanged for that name on the view
 * model re-runs the getter. Bindings for the command and the year and quarter lists have no
 * setter, and some factories also copy the markup's converter. The factories keep no state and can
 * be called in any order.
 */
using LannoTro.Controls;

namespace LannoTro.Views;

public partial class TrendsStatisticsView : AppContentPage
{
    /// <summary>
    /// Binds ShowCompactPills as a bool and keeps the converter declared in markup, so the target
    /// receives the converted value rather than the raw bool, and a value flowing back passes
    /// through the converter's ConvertBack before reaching the setter.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase ShowCompactPillsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // The setter runs only when the binding flows from target to source, as under TwoWay or
        // OneWayToSource modes, and assigns the incoming bool to the view model property.
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.ShowCompactPills = value; });
        // The getter returns a tuple whose second item, true, tells the binding the value was
        // resolved. The handler pair (source => source, "ShowCompactPills") makes the binding
        // listen on the view model itself and refresh when it raises PropertyChanged for that
        // property.
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.ShowCompactPills, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "ShowCompactPills") });
        // The converter is copied from the markup extension after construction, so the binding
        // uses whatever converter the XAML declared for this use.
        binding.Converter = (extension.Converter!);
        return binding;
    }
    /// <summary>
    /// Builds a bool binding to IsDaySelected with no converter, so the raw bool reaches the
    /// target, and a target-side change writes straight into the view model.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase DaySelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDaySelected = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDaySelected, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDaySelected") });
    }
    /// <summary>
    /// Builds a binding of the same shape as DaySelectedBinding, also on IsDaySelected, returned as
    /// a separate instance so another control can hold its own binding to the same property.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase DaySelectedSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDaySelected = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDaySelected, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDaySelected") });
    }
    /// <summary>
    /// Binds IsBusy through the markup's converter. With a bool-to-bool inverting converter, for
    /// example, IsBusy true would reach the target as false.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase BusyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsBusy = value; });
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsBusy, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsBusy") });
        binding.Converter = (extension.Converter!);
        return binding;
    }
    /// <summary>
    /// Binds OpenPickerCommand as an ICommand. Because setter is null, the binding only carries the
    /// command from view model to control and never writes back.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase OpenPickerCommandBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // If the view model raises PropertyChanged for OpenPickerCommand, the getter runs again
        // and the control receives the current command instance.
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Windows.Input.ICommand>(getter: static source => (source.OpenPickerCommand, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "OpenPickerCommand") });
    }
    /// <summary>
    /// Binds PeriodLabel as a string. The setter lets a target-side text change be written back,
    /// and a null label from the view model passes through unchanged because no converter is
    /// applied.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PeriodLabelBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>((source, value) => { source.PeriodLabel = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>(getter: static source => (source.PeriodLabel, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PeriodLabel") });
    }
    /// <summary>
    /// DataReadyConvertedBinding and DataReadyBinding both watch IsDataReady. This one passes the
    /// value through the markup's converter, while DataReadyBinding hands the raw bool to its
    /// target.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase DataReadyConvertedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDataReady = value; });
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDataReady, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDataReady") });
        binding.Converter = (extension.Converter!);
        return binding;
    }
    /// <summary>
    /// Builds a bool binding to IsDataReady without a converter, whose setter can write the
    /// target's value back into the view model.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase DataReadyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsDataReady = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsDataReady, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsDataReady") });
    }
    /// <summary>
    /// Binds IsPickerOpen in a form that can flow both ways, so a control that changes its own
    /// bound value updates IsPickerOpen, and a change raised by the view model updates the control.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PickerOpenBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsPickerOpen = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsPickerOpen, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsPickerOpen") });
    }
    /// <summary>
    /// Binds PickerTitle as a string, refreshed whenever the view model raises PropertyChanged for
    /// PickerTitle.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PickerTitleBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>((source, value) => { source.PickerTitle = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, string>(getter: static source => (source.PickerTitle, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerTitle") });
    }
    /// <summary>
    /// Binds IsYearSelected as a bool with no converter, writable back from the target.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase YearSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsYearSelected = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsYearSelected, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsYearSelected") });
    }
    /// <summary>
    /// Binds AvailableYears as a List&lt;int&gt; with no setter. The target refreshes only when
    /// PropertyChanged names AvailableYears, so reassigning the property updates it, while adding
    /// items to the existing List&lt;int&gt; raises no notification through this binding.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableYearsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => (source.AvailableYears, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableYears") });
    }
    /// <summary>
    /// Binds PickerYear as an int. A value pushed from the target is assigned as is, and the
    /// binding applies no range check, so any limits must come from the view model or the control.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PickerYearBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerYear = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerYear, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerYear") });
    }
    /// <summary>
    /// Binds IsQuarterSelected as a bool with no converter, writable back from the target.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase QuarterSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsQuarterSelected = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsQuarterSelected, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsQuarterSelected") });
    }
    /// <summary>
    /// Builds a binding of the same shape as AvailableYearsBinding, returned as a new instance for
    /// a second control bound to the year list. It carries the same refresh-on-reassignment
    /// behaviour.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableYearsSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => (source.AvailableYears, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableYears") });
    }
    /// <summary>
    /// Builds a binding of the same shape as PickerYearBinding, returned as a separate instance so
    /// two controls can each write the selected year into PickerYear.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PickerYearSecondBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerYear = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerYear, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerYear") });
    }
    /// <summary>
    /// Binds AvailableQuarters as a read-only List&lt;int&gt; flowing from view model to target. As
    /// with the year list, only a PropertyChanged for AvailableQuarters makes the target re-read
    /// it.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase AvailableQuartersBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, global::System.Collections.Generic.List<int>>(getter: static source => (source.AvailableQuarters, true), setter: null, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "AvailableQuarters") });
    }
    /// <summary>
    /// Binds PickerQuarter as an int. The setter stores whatever int the target supplies, for
    /// example 3 if the third entry value is chosen, with no range check at this level.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase PickerQuarterBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>((source, value) => { source.PickerQuarter = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, int>(getter: static source => (source.PickerQuarter, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "PickerQuarter") });
    }
    /// <summary>
    /// Binds IsMonthSelected as a bool with no converter, writable back from the target and
    /// refreshed when the view model raises PropertyChanged for IsMonthSelected.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase MonthSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        var setter = new global::System.Action<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>((source, value) => { source.IsMonthSelected = value; });
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.TrendsStatisticsViewModel, bool>(getter: static source => (source.IsMonthSelected, true), setter: setter, handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TrendsStatisticsViewModel, object?>, string>[] { new(static source => source, "IsMonthSelected") });
    }
}
