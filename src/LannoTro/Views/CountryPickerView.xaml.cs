/*
 * Builds the page's XAML layout, then binds it to the supplied country picker view model.
 */
namespace LannoTro.Views;

public partial class CountryPickerView : Controls.AppContentPage
{
	public CountryPickerView(ViewModels.CountryPickerViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
	}
}
