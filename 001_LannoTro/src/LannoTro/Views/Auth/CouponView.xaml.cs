using System.Diagnostics;

using LannoTro.Controls;
using LannoTro.Services;
using LannoTro.ViewModels.Auth;

namespace LannoTro.Views;

public partial class CouponView : AppContentPage
{
    private readonly TenantConfigService _tenantConfig = App.Services.GetRequiredService<TenantConfigService>();
    private readonly METService _metService = App.Services.GetRequiredService<METService>();
    public CouponView(string regKey, bool isCouponEditor = false, string? regKeyTitle = null,
        string? regKeyReg = null, string? regKeyPlan = null, DateTime? regKeyExpiry = null, string? regKeyEmail = null,
        string? regKeyDevices = null, string? regKeyEntitlements = null,
        string? regKeyPolicy = null)
    {
        InitializeComponent();
        
        var viewModel = AppHost.Resolve<CouponViewModel>();
        viewModel.RegKey = regKey;
        viewModel.RegKeyTitle = regKeyTitle;
        viewModel.RegKeyPlan = regKeyPlan;
        viewModel.RegKeyExpiry = regKeyExpiry;
        viewModel.RegKeyEmail = regKeyEmail;
        viewModel.RegKeyDevices = regKeyDevices;
        viewModel.RegKeyEntitlements = regKeyEntitlements;
        viewModel.RegKeyPolicy = regKeyPolicy;
        if (isCouponEditor == true && regKey != null && regKeyReg != null)
        {
            viewModel.Registration = TempData.PopData<MyRegistration>(regKeyReg);
        }
        else if (regKey != null && !regKeyPlan.IsNullOrEmpty() && regKeyExpiry != null && regKeyEmail != null)
        {
            viewModel.Registration = TempData.PopData<MyRegistration>(regKeyReg);
        }

        BindingContext = viewModel;
    }
    private async void OnCopyToClipDataRegKeyClicked(object? sender, TappedEventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await ShowNoInternetConnectionAlert();
            return;
        }

        if (sender is Label regKeyLabel &&
            !string.IsNullOrWhiteSpace(regKeyLabel.Text))
        {
            await Clipboard.SetTextAsync(regKeyLabel.Text);

            AppDebugView.Default.PushMessage(
                LogKind.Debug,
                $"{regKeyLabel.Text} - 클립보드에 KeyCode가 복사되었습니다.");

            await ToastService.ShowAsync("RegKey가 복사되었습니다");
        }

        e.Handled = true;
    }
    protected override async void OnAppearing()
    {
        
        // 가격/티어/결제수단 로드
        try
        {
            var api = _tenantConfig.GetApiBaseUrl();
            _metService.InitBaby(api, AuthService.Instance.AccessToken!, AuthService.Instance.RefreshToken!);
            await _metService.RefreshBaby();
        }
        catch (Exception xe)
        {
            AppDebugView.Default.PushMessage(LogKind.Debug, xe.ToString());
        }

        base.OnAppearing();
    }
}
