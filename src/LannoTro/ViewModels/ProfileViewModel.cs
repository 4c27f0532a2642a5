/*
 * Navigates from the profile page to one of three sections, Account, Coupon or Level. Each section
 * has its own in-progress flag, and all three commands share one helper, which refuses to start
 * while any navigation is running. The tile-interactable properties are derived from the other two
 * sections' flags. While one tile is navigating, the other two are disabled and the active tile
 * stays interactable.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace LannoTro.ViewModels
{
    public partial class ProfileViewModel : ObservableObject
    {
        /// <summary>
        /// Each flag notifies the aggregate property and the other two tiles' interactable
        /// properties. Its own tile's property does not read this flag, so it needs no
        /// notification.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyProfileNavigationInProgress))]
        [NotifyPropertyChangedFor(nameof(IsCouponTileInteractable))]
        [NotifyPropertyChangedFor(nameof(IsLevelTileInteractable))]
        private bool isNavigatingAccount;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyProfileNavigationInProgress))]
        [NotifyPropertyChangedFor(nameof(IsAccountTileInteractable))]
        [NotifyPropertyChangedFor(nameof(IsLevelTileInteractable))]
        private bool isNavigatingCoupon;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyProfileNavigationInProgress))]
        [NotifyPropertyChangedFor(nameof(IsAccountTileInteractable))]
        [NotifyPropertyChangedFor(nameof(IsCouponTileInteractable))]
        private bool isNavigatingLevel;

        public ProfileViewModel()
        {
        }

        public bool IsAnyProfileNavigationInProgress => IsNavigatingAccount || IsNavigatingCoupon || IsNavigatingLevel;

        public bool IsAccountTileInteractable => !IsNavigatingCoupon && !IsNavigatingLevel;

        public bool IsCouponTileInteractable => !IsNavigatingAccount && !IsNavigatingLevel;

        public bool IsLevelTileInteractable => !IsNavigatingAccount && !IsNavigatingCoupon;

        private async Task NavigateToProfileSectionAsync(Action<bool> setLoading, string route)
        {
            // The guard lets only one section navigation run at a time. For example, tapping
            // Coupon while Account is navigating returns immediately.
            if (IsAnyProfileNavigationInProgress)
            {
                return;
            }

            setLoading(true);
            // The flag is already set before this 50 ms pause, so calls arriving during the pause
            // stop at the guard.
            await Task.Delay(50);
            try
            {
                if (Shell.Current != null)
                {
                    await Shell.Current.GoToAsync(route);
                }
            }
            finally
            {
                // Clears the section's flag even when GoToAsync throws, so the tiles become
                // interactable again.
                setLoading(false);
            }
        }

        [RelayCommand]
        private Task NavigateToAccountInfo()
        {
            // The lambda writes IsNavigatingAccount, which raises change notifications for the
            // dependent properties.
            return NavigateToProfileSectionAsync(v => IsNavigatingAccount = v, "Account");
        }

        [RelayCommand]
        private Task NavigateToCoupon()
        {
            return NavigateToProfileSectionAsync(v => IsNavigatingCoupon = v, "Coupon");
        }

        [RelayCommand]
        private Task NavigateToAccountLevel()
        {
            return NavigateToProfileSectionAsync(v => IsNavigatingLevel = v, "Level");
        }
    }
}
