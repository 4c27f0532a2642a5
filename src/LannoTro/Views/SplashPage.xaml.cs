/*
 * Splash screen that shows a sized icon on non-iOS desktops, runs the view model's boot process
 * once the page appears, and then either installs AppShell as the window's page or exits after a
 * wait. While the view model reports offline, a connectivity icon pulses. The pulse starts on
 * appearing and restarts whenever IsOnline changes to false. The loop ends by itself once IsOnline
 * turns true.
 */
using System.ComponentModel;
using ObleVex.Core.Services;
using LannoTro.Services;
using LannoTro.ViewModels;

namespace LannoTro.Views
{
    public partial class SplashPage : ContentPage
    {
        private const double NativeSplashBaseSize = 256d;
        private const double NativeSplashIconSafeZoneRatio = 0.75d;

        private readonly SplashPageViewModel _viewModel;
        private readonly IExitService _exitService;
        private readonly IServiceProvider _serviceProvider;

        private readonly IAuthSessionService _authSessionService;
        private readonly bool _showLogo;
        public SplashPage(
            SplashPageViewModel viewModel,
            IExitService exitService,
            IServiceProvider serviceProvider,
            IAuthSessionService authSessionService)
        {
            InitializeComponent();

            BindingContext = _viewModel = viewModel;
            _exitService = exitService;
            _serviceProvider = serviceProvider;
            _authSessionService = authSessionService;

            // Desktop only except iOS: full logo. Android and iOS: icon inside the SplashScreen window.
            _showLogo = DeviceInfo.Idiom == DeviceIdiom.Desktop && DeviceInfo.Platform != DevicePlatform.iOS;

            if (_showLogo)
            {
                // Same inset as the native splash window: icon occupies 75% of its 256dp layout pass.
                const double iconSide = NativeSplashBaseSize * NativeSplashIconSafeZoneRatio;
                SplashIcon.WidthRequest = iconSide;
                SplashIcon.HeightRequest = iconSide;
                SplashIcon.IsVisible = true;

                // Native launcher icon sits at center (like this control); text is below — do not center the whole stack.
                ProgressStack.VerticalOptions = LayoutOptions.End;
                // The 40-unit bottom margin keeps the progress text clear of the screen edge while
                // it sits at the end of the layout.
                ProgressStack.Margin = new Thickness(0, 0, 0, 40);
            }
            else
            {
                SplashIcon.IsVisible = false;
                ProgressStack.VerticalOptions = LayoutOptions.Center;
                ProgressStack.Margin = new Thickness(0d);
            }

            // The handler receives every property change and filters for IsOnline itself.
            _viewModel.PropertyChanged += OnIsOnlinePropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            StartConnectivityIconAnimation();

            await Task.Delay(100);

            // Boot runs only after the icon animation has been started, so the pulse is visible
            // during boot if already offline.
            var success = await _viewModel.StartBootProcessAsync();

            if (success)
            {
                // Replaces the page of the first window with an AppShell resolved from the service
                // provider; LogoutAsync(true) is awaited only after the swap.
                Application.Current!.Windows[0].Page = _serviceProvider.GetRequiredService<AppShell>();
                await _authSessionService.LogoutAsync(true);
            }
            else
            {
                // On boot failure the page stays up for 15000 ms (15 seconds) before the exit
                // service is called.
                await Task.Delay(15000);
                _exitService.Exit();
            }
        }

        private void OnIsOnlinePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change to offline starts the animation; going online needs no action because
            // the loop checks IsOnline.
            if (e.PropertyName == nameof(SplashPageViewModel.IsOnline)
                && !_viewModel.IsOnline)
            {
                StartConnectivityIconAnimation();
            }
        }

        private void OnConnectivityOverlayTapped(object? sender, TappedEventArgs e)
        {
        }

        /// <summary>
        /// Gentle pulse animation for the offline message icon.
        /// Uses ScaleToAsync in a loop with CubicInOut easing.
        /// </summary>
        private void StartConnectivityIconAnimation()
        {
            if (ConnectivityIcon is null)
            {
                return;
            }

            if (_viewModel.IsOnline)
            {
                return; // Don't animate when online
            }

            // The task is discarded, so this method returns immediately and does not wait for the
            // animation.
            _ = AnimateIconAsync();

            return;

            async Task AnimateIconAsync()
            {
                // IsOnline is checked only between full cycles, so after going online the current
                // 1600 ms cycle (two 800 ms scales) still finishes.
                while (!_viewModel.IsOnline)
                {
                    await ConnectivityIcon.ScaleToAsync(1.1, 800, Easing.CubicInOut);
                    await ConnectivityIcon.ScaleToAsync(0.85, 800, Easing.CubicInOut);
                }
            }
        }
    }
}
