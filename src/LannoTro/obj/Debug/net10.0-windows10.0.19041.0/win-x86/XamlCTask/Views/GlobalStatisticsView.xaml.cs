/*
 * Builds the page's compiled bindings to GlobalStatisticsViewModel as static factories. Each
 * factory takes the markup's BindingExtension and returns a new TypedBinding that reads one
 * view-model member through lambdas instead of reflection. The eighteen factories form three runs
 * of six, one run each for Global (vo to vt), Images (vu to vz) and AudioVideo (wa to wf). Every
 * run has the same order: a read-only command binding, then the run's selected flag alternating
 * with ShowCompactPills. The fifth factory in each run is the only one that uses the extension. No
 * factory keeps state, and every call returns a fresh binding object.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using LannoTro.ViewModels;
using LannoTro.Views;

using Microsoft.Maui.Controls.Internals;

namespace LannoTro.Views;

public partial class GlobalStatisticsView : global::LannoTro.Controls.AppContentPage
{
/// <summary>
/// Builds a binding to SelectGlobalCommand with no setter, so values only flow from the view model
/// to the view. The extension argument is never read, so any converter or other setting it holds
/// has no effect on this binding.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vo (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	// The type arguments make the getter and setter take a GlobalStatisticsViewModel directly, so
	// they only run when the binding context is that type. They also fix the bound value as
	// ICommand.
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Windows.Input.ICommand>(
		getter: (BindingItemSource) =>
		{
			// The getter returns a pair of the value and true. True marks the lookup as resolved,
			// so a null command still reaches the target as null instead of counting as a failed
			// path.
			return ((System.Windows.Input.ICommand)
				BindingItemSource.SelectGlobalCommand, true);
		},
		setter: null,
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"SelectGlobalCommand"
			),
		});
	// The cast only widens the static type; the caller gets back the same TypedBinding instance
	// that was built above.
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Binds IsGlobalSelected both ways. The getter pushes the flag to the view, and the setter lets
/// the view write a change back into the view model.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vp (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	// The one handler entry returns the view model itself, paired with the name IsGlobalSelected.
	// The binding listens for PropertyChanged under that name on that object and reruns the getter
	// when it fires. If the view model raises the event under any other name, the view keeps the
	// old value.
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			// A bool can never be null, so this getter always reports a resolved value.
			return (
				BindingItemSource.IsGlobalSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			// The write goes straight through the view model's property setter, so whatever that
			// setter does runs on every change that comes from the view.
			BindingItemSource.IsGlobalSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsGlobalSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Binds ShowCompactPills both ways. It has the same shape as vp, with only the member and the
/// handler's property name changed.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vq (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			// A write from the view replaces ShowCompactPills on the shared view model, so every
			// other binding on that member picks up the new value through its own handler.
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Builds a new binding with the same member, direction and handler as vp. Each call makes its own
/// instance, so attaching or detaching one target does not touch another.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vr (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsGlobalSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsGlobalSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsGlobalSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// This is the only Global factory that reads the extension. It copies the extension's converter
/// onto an otherwise plain two-way ShowCompactPills binding.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vs (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	// The converter is read before the binding is built. If extension.Converter is null, the
	// binding has no converter and passes the bool through unchanged.
	var booleanConverter = extension.Converter;
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	// The converter is assigned after construction because the constructor takes none. From then
	// on the converter shapes the value on its way to the target and, through ConvertBack, on
	// writes back into ShowCompactPills.
	TB.Converter = booleanConverter;
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Closes the Global run with a third independent two-way binding on IsGlobalSelected.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vt (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsGlobalSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsGlobalSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsGlobalSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Starts the Images run with a command binding shaped like vo. It has no setter and a single
/// handler named SelectImagesCommand.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vu (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Windows.Input.ICommand>(
		getter: (BindingItemSource) =>
		{
			// The cast makes whatever type SelectImagesCommand declares fit the ICommand type
			// argument, so the getter's pair matches the binding's value type.
			return ((System.Windows.Input.ICommand)
				BindingItemSource.SelectImagesCommand, true);
		},
		setter: null,
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"SelectImagesCommand"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Binds IsImagesSelected both ways. It plays the same part in the Images run that vp plays in the
/// Global run.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vv (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsImagesSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsImagesSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsImagesSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Builds the Images run's plain ShowCompactPills binding, with no converter attached.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vw (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
internal static global::Microsoft.Maui.Controls.BindingBase vx (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsImagesSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsImagesSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsImagesSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Mirrors vs for the Images run. The extension's converter is copied onto a two-way
/// ShowCompactPills binding.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vy (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var booleanConverter = extension.Converter;
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	// Without this assignment, a converter given in markup for this binding would be dropped,
	// because the constructor has no converter parameter.
	TB.Converter = booleanConverter;
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Closes the Images run with another two-way binding on IsImagesSelected.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase vz (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsImagesSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsImagesSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsImagesSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Starts the AudioVideo run with a binding to SelectAudioVideoCommand. The setter is null, so the
/// view cannot replace the command.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase wa (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Windows.Input.ICommand>(
		getter: (BindingItemSource) =>
		{
			return ((System.Windows.Input.ICommand)
				BindingItemSource.SelectAudioVideoCommand, true);
		},
		setter: null,
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"SelectAudioVideoCommand"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Binds IsAudioVideoSelected both ways. The handler name must match the name the view model
/// raises, or the view will not refresh.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase wb (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsAudioVideoSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsAudioVideoSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsAudioVideoSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Builds the AudioVideo run's plain ShowCompactPills binding, and it ignores the extension.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase wc (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
internal static global::Microsoft.Maui.Controls.BindingBase wd (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsAudioVideoSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsAudioVideoSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsAudioVideoSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Mirrors vs and vy for the AudioVideo run, and is the only factory in that run that reads
/// extension.Converter.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase we (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var booleanConverter = extension.Converter;
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.ShowCompactPills, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.ShowCompactPills = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"ShowCompactPills"
			),
		});
	TB.Converter = booleanConverter;
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
/// <summary>
/// Closes the AudioVideo run with a third two-way binding on IsAudioVideoSelected. Its structure
/// matches vt and vz.
/// </summary>
internal static global::Microsoft.Maui.Controls.BindingBase wf (global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
{
	var TB = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.GlobalStatisticsViewModel, global::System.Boolean>(
		getter: (BindingItemSource) =>
		{
			return (
				BindingItemSource.IsAudioVideoSelected, true);
		},
		setter: (BindingItemSource, value) =>
		{
			BindingItemSource.IsAudioVideoSelected = value;
		},
		handlers: new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.GlobalStatisticsViewModel, object>, string>[]
		{
			new(
				static (BindingItemSource) => BindingItemSource,
				"IsAudioVideoSelected"
			),
		});
	return (global::Microsoft.Maui.Controls.BindingBase)TB;
}
}
