/*
 * Builds the typed bindings that connect TagStatisticsView's markup to properties of
 * TagStatisticsViewModel. There is one static factory per bound use, and each takes the markup's
 * BindingExtension and returns a new BindingBase. Each factory combines three parts: a getter
 * lambda that reads the property straight off the view model, an optional setter lambda, and one
 * handler entry naming that property so the binding can refresh when the view model reports a
 * change under that name. Read-only sources get a null setter, and only some factories copy the
 * extension's converter onto the binding they return. The methods share no state, so they can run
 * in any order, and every call builds a fresh binding.
 */
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
namespace LannoTro.Views;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views\\TagStatisticsView.xaml")]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "10.0.0.0")]
public partial class TagStatisticsView : global::LannoTro.Controls.AppContentPage
{
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateShowCompactPillsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Writes a value from the bound control back into ShowCompactPills, so a two-way binding
        // can let the user toggle the view model's flag.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.ShowCompactPills = value;
        // Reads ShowCompactPills directly, with no reflection, and pairs it with true; the getter
        // never reports a failed lookup, so the binding always takes the returned value as valid.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.ShowCompactPills, true);

        // The single handler pairs a selector that returns the view model itself with the name
        // "ShowCompactPills"; for example, a PropertyChanged event raised for "ShowCompactPills"
        // on that object makes the binding re-run the getter, while events for other names are
        // ignored.
        var binding =
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "ShowCompactPills")
                    });
        // Copies any converter set on the markup extension onto the typed binding, so the bool can
        // be turned into another target type before it reaches the control; without this line a
        // converter written in the markup would have no effect here.
        binding.Converter = extension.Converter;
        // Returns the binding configured with the converter; the caller attaches it to the target
        // property.
        return binding;
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsDaySelectedBinding1(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for IsDaySelected; it lets a control such as a toggle or radio option push its
        // checked state back into the view model.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsDaySelected = value;
        // The getter reads IsDaySelected as a bool and always marks the read as successful.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsDaySelected, true);

        // Unlike the ShowCompactPills factory, this one returns the binding without reading
        // anything from extension, so no converter from the markup is carried over.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsDaySelected")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsDaySelectedBinding2(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // This setter and getter are identical to those of CreateIsDaySelectedBinding1; a separate
        // factory exists so a second IsDaySelected binding in the markup gets its own binding
        // instance.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsDaySelected = value;
        // Reads the same IsDaySelected flag as the first factory, so both bound controls stay in
        // step whenever the view model changes it.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsDaySelected, true);

        // Listens for changes named "IsDaySelected" on the view model itself and returns the
        // binding without applying a converter.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsDaySelected")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsBusyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Writes back into IsBusy if the binding mode sends values from the control to the view
        // model; in a one-way binding this lambda goes unused.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsBusy = value;
        // Reads the IsBusy flag; the true in the tuple tells the binding the value was resolved,
        // even when the flag is false.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsBusy, true);

        // Re-evaluates when the view model raises a change named "IsBusy", so an indicator bound
        // here updates as soon as the flag flips.
        var binding =
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsBusy")
                    });
        // Takes the converter from the markup, for example one that inverts the bool, so the same
        // IsBusy flag can hide one element while it shows another.
        binding.Converter = extension.Converter;
        // Returns the binding with the copied converter in place.
        return binding;
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateOpenPickerCommandBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // A null setter: the command property is only read, so there is no lambda to call, and a
        // target value is never written back into OpenPickerCommand.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Windows.Input.ICommand> set = null;
        // Reads OpenPickerCommand as an ICommand and reports success; a control's Command property
        // picks it up through this getter.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (global::System.Windows.Input.ICommand Value, bool Success)> get = source => (source.OpenPickerCommand, true);

        // Refreshes only when a change named "OpenPickerCommand" is raised, so if the view model
        // swaps in another command object the control receives the new one.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Windows.Input.ICommand>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "OpenPickerCommand")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreatePeriodLabelBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for PeriodLabel; it is only called if the binding sends text from the control
        // back to the view model.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, string> set = (source, value) => source.PeriodLabel = value;
        // Reads PeriodLabel as a string and always reports success, so a null label reaches the
        // control as null rather than as a failed lookup.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (string Value, bool Success)> get = source => (source.PeriodLabel, true);

        // The binding tracks changes to "PeriodLabel" on the view model itself and is returned
        // without a converter.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, string>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "PeriodLabel")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsDataReadyConvertedBinding1(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for IsDataReady, used only when values flow from the bound control back to the
        // view model.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsDataReady = value;
        // Reads IsDataReady directly; this factory and the next one exist so the flag can feed two
        // different converted targets.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsDataReady, true);

        // Re-reads IsDataReady whenever the view model reports a change under that exact name.
        var binding =
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsDataReady")
                    });
        // Copies the markup's converter; for example, a converter that negates the bool would make
        // this element visible while data is not ready.
        binding.Converter = extension.Converter;
        // Returns the binding with its converter attached.
        return binding;
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsDataReadyConvertedBinding2(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Same setter as in CreateIsDataReadyConvertedBinding1; each call still gets its own
        // lambda and binding object.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsDataReady = value;
        // Reads the same IsDataReady flag, so every element bound to it changes together.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsDataReady, true);

        // Subscribes by the name "IsDataReady", matching the name the view model must raise for
        // this binding to refresh.
        var binding =
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsDataReady")
                    });
        // Uses the converter given on this particular markup entry, which may differ from the one
        // used by the first converted binding.
        binding.Converter = extension.Converter;
        // Returns the second converted IsDataReady binding.
        return binding;
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateDrawableBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // No setter: the WordCloudDrawable is only handed to the view, so a value from the view is
        // never stored back in Drawable.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, global::ObleVex.Core.Graphics.Drawables.WordCloudDrawable> set = null;
        // Reads the view model's Drawable so a graphics control can render the word cloud object
        // it holds.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (global::ObleVex.Core.Graphics.Drawables.WordCloudDrawable Value, bool Success)> get = source => (source.Drawable, true);

        // When the view model raises a change named "Drawable", the binding fetches the object
        // again, so replacing the drawable makes the control use the new instance.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, global::ObleVex.Core.Graphics.Drawables.WordCloudDrawable>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "Drawable")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsDataReadyBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for IsDataReady, used only if the binding mode sends values back from the
        // control.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsDataReady = value;
        // Reads IsDataReady directly; unlike the two converted variants, this factory passes the
        // raw bool through.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsDataReady, true);

        // Returns a binding that ignores the extension, so the flag reaches the target without
        // conversion and refreshes on changes named "IsDataReady".
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsDataReady")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsPickerOpenBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Writes a changed value from the control back into IsPickerOpen, which lets a two-way
        // binding close or open the picker from the view side.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsPickerOpen = value;
        // Reads IsPickerOpen and always marks the result as valid.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsPickerOpen, true);

        // Refreshes on "IsPickerOpen" changes, so a view model that opens the picker, for example
        // through OpenPickerCommand, is reflected in the view once it raises that name.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsPickerOpen")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreatePickerTitleBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for PickerTitle, called only when the binding sends text back to the view model.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, string> set = (source, value) => source.PickerTitle = value;
        // Reads PickerTitle as a string and reports success.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (string Value, bool Success)> get = source => (source.PickerTitle, true);

        // Watches the view model for changes named "PickerTitle" and returns the binding without a
        // converter.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, string>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "PickerTitle")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsYearSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for IsYearSelected, used when a control such as a toggle pushes its state back.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsYearSelected = value;
        // Reads the IsYearSelected flag, which sits alongside IsDaySelected and IsQuarterSelected
        // as one of the selection flags on the view model.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsYearSelected, true);

        // Tracks "IsYearSelected" on the view model itself and returns the binding without reading
        // the extension.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsYearSelected")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAvailableYearsBinding1(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Null setter: the list of years is only supplied to the view, so a value from the control
        // is never assigned to AvailableYears.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>> set = null;
        // Returns the List<int> instance held by AvailableYears, as a picker's item source would
        // need.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (global::System.Collections.Generic.List<int> Value, bool Success)> get = source => (source.AvailableYears, true);

        // Refreshes only when a change named "AvailableYears" is raised; adding to or removing
        // from the same List<int> raises no such name, so the view sees a new set of years only
        // when the view model reports the property as changed.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "AvailableYears")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreatePickerYearBinding1(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Writes the year chosen in the control back into PickerYear, which is how a selection
        // made in the view reaches the view model.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, int> set = (source, value) => source.PickerYear = value;
        // Reads PickerYear as an int and reports success, so the control shows whatever year the
        // view model currently holds.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (int Value, bool Success)> get = source => (source.PickerYear, true);

        // Re-reads PickerYear when the view model raises a change under that name and returns the
        // binding without a converter.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, int>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "PickerYear")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateIsQuarterSelectedBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Setter for IsQuarterSelected, used when the control sends its state back.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, bool> set = (source, value) => source.IsQuarterSelected = value;
        // Reads IsQuarterSelected and always marks the read as successful.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (bool Value, bool Success)> get = source => (source.IsQuarterSelected, true);

        // Refreshes on changes named "IsQuarterSelected" and ignores the extension argument.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, bool>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "IsQuarterSelected")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAvailableYearsBinding2(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Null setter, as in CreateAvailableYearsBinding1; the second binding of the year list is
        // also read-only.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>> set = null;
        // Reads the same AvailableYears list as the first factory, so both pickers draw on one
        // shared collection instance.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (global::System.Collections.Generic.List<int> Value, bool Success)> get = source => (source.AvailableYears, true);

        // Returns a second, independent binding that refreshes on "AvailableYears" changes.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "AvailableYears")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreatePickerYearBinding2(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Same write-back to PickerYear as CreatePickerYearBinding1; a year chosen in either bound
        // control updates the one property.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, int> set = (source, value) => source.PickerYear = value;
        // Reads PickerYear, so both bound controls show the same year after the view model raises
        // a change for it.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (int Value, bool Success)> get = source => (source.PickerYear, true);

        // Returns a separate binding instance for the second PickerYear use, tracking changes
        // named "PickerYear".
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, int>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "PickerYear")
                    });
    }
    /// <summary>
    /// Binding BindingBase
    /// </summary>
    /// <param name="extension">Binding Markup Extension</param>
    /// <returns>Typed Binding BindingBase</returns>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAvailableQuartersBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
    {
        // Null setter: AvailableQuarters is a read-only source for the view, so a target value is
        // never written back into it.
        global::System.Action<global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>> set = null;
        // Reads the List<int> from AvailableQuarters and reports success.
        global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, (global::System.Collections.Generic.List<int> Value, bool Success)> get = source => (source.AvailableQuarters, true);

        // Refreshes only when the view model raises a change named "AvailableQuarters"; like the
        // year list, edits made in place to the same list raise no such name.
        return
            new global::Microsoft.Maui.Controls.Internals.TypedBinding
                <global::LannoTro.ViewModels.TagStatisticsViewModel, global::System.Collections.Generic.List<int>>(get, set,
                    new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>[]
                    {
                        new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.TagStatisticsViewModel, object>, string>(
                            (global::LannoTro.ViewModels.TagStatisticsViewModel source) => source, "AvailableQuarters")
                    });
    }
}
