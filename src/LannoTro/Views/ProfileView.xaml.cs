/*
 * Profile page that binds the view model passed in by its caller, then loads its XAML layout.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;
 
namespace LannoTro.Views
{
    public partial class ProfileView : AppContentPage
    {
        public ProfileView(ProfileViewModel viewModel)
            : base(true)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
