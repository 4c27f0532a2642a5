using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class LogoutPage : ContentPage
{
    public LogoutPage()
    {
        InitializeComponent();
        BindingContext = new LogoutViewModel(Navigation);
    }

    protected override bool OnBackButtonPressed()
    {
        // Block back navigation while logging out
        return true;
    }
}
