using LannoTro.Controls;
using LannoTro.ViewModels;
using Microsoft.Maui.Controls.Xaml.Diagnostics;

namespace LannoTro.Views;

public partial class AccountView : AppContentPage
{
}
