/*
 * Builds the period-selection panel in code by binding each control to properties and commands of
 * a TagStatisticsViewModel, which must be the inherited BindingContext. The month, week and day
 * sections each show or hide from their own flag on the view model. Close and Apply run view-model
 * commands, and the IsApplyingPicker flag both disables those buttons and runs the activity
 * indicator.
 */
using CommunityToolkit.Maui.Converters;
using LannoTro.ViewModels;
using LannoTro.Controls;

namespace LannoTro.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TagStatisticsView : AppContentPage
{
    /// <summary>
    /// The static lambda bindings are typed, so the compiler checks each property path against
    /// TagStatisticsViewModel.
    /// </summary>
    View CreatePeriodPickerPanel()
    {
        var quarterPicker = new Picker();
        quarterPicker.SetBinding(Picker.SelectedItemProperty, static (TagStatisticsViewModel vm) => vm.PickerQuarter);

        // Both this picker and weekYearPicker bind to AvailableYears and PickerYear, so a year
        // chosen in the month section also shows in the week section.
        var monthYearPicker = new Picker();
        monthYearPicker.SetBinding(Picker.ItemsSourceProperty, static (TagStatisticsViewModel vm) => vm.AvailableYears);
        monthYearPicker.SetBinding(Picker.SelectedItemProperty, static (TagStatisticsViewModel vm) => vm.PickerYear);

        var monthPicker = new Picker();
        monthPicker.SetBinding(Picker.ItemsSourceProperty, static (TagStatisticsViewModel vm) => vm.AvailableMonths);
        monthPicker.SetBinding(Picker.SelectedItemProperty, static (TagStatisticsViewModel vm) => vm.PickerMonth);

        var monthSection = new HorizontalStackLayout { monthYearPicker, monthPicker };
        // The month section is shown only while IsMonthSelected is true.
        monthSection.SetBinding(VisualElement.IsVisibleProperty, static (TagStatisticsViewModel vm) => vm.IsMonthSelected);

        var weekYearPicker = new Picker();
        weekYearPicker.SetBinding(Picker.ItemsSourceProperty, static (TagStatisticsViewModel vm) => vm.AvailableYears);
        weekYearPicker.SetBinding(Picker.SelectedItemProperty, static (TagStatisticsViewModel vm) => vm.PickerYear);

        var weekPicker = new Picker();
        weekPicker.SetBinding(Picker.ItemsSourceProperty, static (TagStatisticsViewModel vm) => vm.AvailableWeeks);
        weekPicker.SetBinding(Picker.SelectedItemProperty, static (TagStatisticsViewModel vm) => vm.PickerWeek);

        var weekRangeLabel = new Label();
        // This label shows the text the view model gives for the chosen week.
        weekRangeLabel.SetBinding(Label.TextProperty, static (TagStatisticsViewModel vm) => vm.PickerWeekRangeLabel);

        var weekSection = new VerticalStackLayout
        {
            new HorizontalStackLayout { weekYearPicker, weekPicker },
            weekRangeLabel
        };
        weekSection.SetBinding(VisualElement.IsVisibleProperty, static (TagStatisticsViewModel vm) => vm.IsWeekSelected);

        var datePicker = new DatePicker();
        datePicker.SetBinding(DatePicker.DateProperty, static (TagStatisticsViewModel vm) => vm.PickerDate);
        // MinSelectableDate and MaxSelectableDate limit which dates the user can pick.
        datePicker.SetBinding(DatePicker.MinimumDateProperty, static (TagStatisticsViewModel vm) => vm.MinSelectableDate);
        datePicker.SetBinding(DatePicker.MaximumDateProperty, static (TagStatisticsViewModel vm) => vm.MaxSelectableDate);

        var daySection = new HorizontalStackLayout { datePicker };
        daySection.SetBinding(VisualElement.IsVisibleProperty, static (TagStatisticsViewModel vm) => vm.IsDaySelected);

        var closeButton = new Button();
        closeButton.SetBinding(Button.CommandProperty, static (TagStatisticsViewModel vm) => vm.ClosePickerCommand);

        var applyButton = new Button();
        applyButton.SetBinding(Button.CommandProperty, static (TagStatisticsViewModel vm) => vm.ApplyPickerCommand);

        var buttonRow = new HorizontalStackLayout { closeButton, applyButton };
        // InvertedBoolConverter disables both buttons while IsApplyingPicker is true, so the user
        // cannot press Close or Apply again while an apply is running.
        buttonRow.SetBinding(VisualElement.IsEnabledProperty, static (TagStatisticsViewModel vm) => vm.IsApplyingPicker, converter: new InvertedBoolConverter());

        var applyingIndicator = new ActivityIndicator();
        applyingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, static (TagStatisticsViewModel vm) => vm.IsApplyingPicker);

        // The order of children here sets their top-to-bottom order on screen.
        return new VerticalStackLayout
        {
            quarterPicker,
            monthSection,
            weekSection,
            daySection,
            buttonRow,
            applyingIndicator
        };
    }
}
