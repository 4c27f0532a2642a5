/*
 * Builds the upload page's message list in code. Each chat message is drawn by one template
 * stacking four sections (progress, tags, action, upload), each bound to properties of the
 * ChatMessage that is its BindingContext. The list is shown twice: once by a CollectionView and
 * once by a bindable stack, both fed from the view model's Messages.
 */
using CommunityToolkit.Maui.Converters;
using LannoTro.Controls;
using LannoTro.Models;
using LannoTro.ViewModels;
using Microsoft.Maui.Layouts;

namespace LannoTro.Views;

public partial class UploadView : AppContentPage
{
	/// <summary>
	/// Two labels side by side show the current and total counts. The cancel button stays in the
	/// layout but is hidden unless IsCancelable is true.
	/// </summary>
	static View CreateProgressSection()
	{
		var text = new Label();
		text.SetBinding(Label.TextProperty, static (ChatMessage m) => m.Text);

		var current = new Label();
		current.SetBinding(Label.TextProperty, static (ChatMessage m) => m.ProgressCurrent);

		var total = new Label();
		total.SetBinding(Label.TextProperty, static (ChatMessage m) => m.ProgressTotal);

		var bar = new ProgressBar();
		bar.SetBinding(ProgressBar.ProgressProperty, static (ChatMessage m) => m.ProgressPercent);

		var cancel = new Button();
		cancel.SetBinding(IsVisibleProperty, static (ChatMessage m) => m.IsCancelable);

		return new VerticalStackLayout
		{
			text,
			new HorizontalStackLayout { current, total },
			bar,
			cancel
		};
	}

	static View CreateTagsSection()
	{
		var text = new Label();
		text.SetBinding(Label.TextProperty, static (ChatMessage m) => m.Text);

		// Wrapping lets tags flow onto a new row when the current row is full.
		var tags = new FlexLayout { Wrap = FlexWrap.Wrap };
		// Inside this template the BindingContext is one string from Tags, so both bindings use
		// that string directly. The description gives screen readers the same text that is shown.
		BindableLayout.SetItemTemplate(tags, new DataTemplate(() =>
		{
			var tag = new Label();
			tag.SetBinding(Label.TextProperty, static (string value) => value);
			tag.SetBinding(SemanticProperties.DescriptionProperty, static (string value) => value);
			return tag;
		}));
		tags.SetBinding(BindableLayout.ItemsSourceProperty, static (ChatMessage m) => m.Tags);

		return new VerticalStackLayout { text, tags };
	}

	static View CreateActionSection()
	{
		var action = new Button();
		action.SetBinding(IsEnabledProperty, static (ChatMessage m) => m.IsActionEnabled);

		var busy = new ActivityIndicator { IsRunning = true };
		// The converter flips IsActionEnabled, so the spinner appears only while the action is
		// disabled. IsRunning is fixed at true, so visibility alone controls it.
		busy.SetBinding(IsVisibleProperty, static (ChatMessage m) => m.IsActionEnabled, converter: new InvertedBoolConverter());

		var text = new Label();
		text.SetBinding(Label.TextProperty, static (ChatMessage m) => m.Text);

		return new VerticalStackLayout { action, busy, text };
	}

	static View CreateUploadSection()
	{
		var percent = new Label();
		// The format rounds to a whole number, for example 42.6 shows as "43%".
		percent.SetBinding(Label.TextProperty, static (ChatMessage m) => m.ProgressPercent, stringFormat: "{0:0}%");

		var bar = new ProgressBar();
		bar.SetBinding(ProgressBar.ProgressProperty, static (ChatMessage m) => m.ProgressPercent);

		var current = new Label();
		current.SetBinding(Label.TextProperty, static (ChatMessage m) => m.ProgressCurrent);

		var total = new Label();
		total.SetBinding(Label.TextProperty, static (ChatMessage m) => m.ProgressTotal);

		var pause = new CheckBox();
		// IsChecked binds two-way by default, so ticking the box sends the new value back to
		// IsPaused. The paused label below follows the same property.
		pause.SetBinding(CheckBox.IsCheckedProperty, static (ChatMessage m) => m.IsPaused);

		var cancel = new Button();
		cancel.SetBinding(IsVisibleProperty, static (ChatMessage m) => m.IsCancelable);

		var running = new ActivityIndicator();
		running.SetBinding(ActivityIndicator.IsRunningProperty, static (ChatMessage m) => m.IsRunning);

		var pausedLabel = new Label();
		pausedLabel.SetBinding(IsVisibleProperty, static (ChatMessage m) => m.IsPaused);

		var text = new Label();
		text.SetBinding(Label.TextProperty, static (ChatMessage m) => m.Text);

		return new VerticalStackLayout
		{
			new HorizontalStackLayout { percent, current, total },
			bar,
			new HorizontalStackLayout { pause, cancel, running, pausedLabel },
			text
		};
	}

	/// <summary>
	/// Every call returns a new template, and its factory builds a fresh tree for each item, so no
	/// view instance is shared between items or between the two containers.
	/// </summary>
	static DataTemplate CreateMessageTemplate() => new(() => new VerticalStackLayout
	{
		CreateProgressSection(),
		CreateTagsSection(),
		CreateActionSection(),
		CreateUploadSection()
	});

	View CreateMessagesView()
	{
		var messages = new CollectionView { ItemTemplate = CreateMessageTemplate() };
		messages.SetBinding(ItemsView.ItemsSourceProperty, static (UploadViewModel vm) => vm.Messages);

		var latest = new VerticalStackLayout();
		// BindableLayout creates one child for every item at once, with no virtualization as
		// CollectionView has.
		BindableLayout.SetItemTemplate(latest, CreateMessageTemplate());
		latest.SetBinding(BindableLayout.ItemsSourceProperty, static (UploadViewModel vm) => vm.Messages);

		// The Grid has no row or column definitions, so both containers share one cell. The
		// later-added stack is drawn on top.
		return new Grid { messages, latest };
	}
}
