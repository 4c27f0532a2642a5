using Microsoft.Maui.Controls;
using LannoTro.ViewModels;
using LannoTro.Views;

namespace LannoTro
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute(nameof(AccountView), typeof(AccountView));

            var clientsTab = new ShellContent
            {
                Title = "Мои клиенты",
                Route = "ClientsTab",
                ContentTemplate = new DataTemplate(() => new ClientList())
            };

            var coponsTab = new ShellContent
            {
                Title = "Мои купоны",
                Route = "CouponsTab",
                ContentTemplate = new DataTemplate(() => new CouponList())
            };

            var scannerTab = new ShellContent
            {
                Title = "Сканнер",
                Route = "ScannerTab",
                ContentTemplate = new DataTemplate(() => new ScanOperatioResult())
            };

            Shell.SetTabBarIsVisible(scannerTab, false);

            // ВКЛАДКА НАСТРОЕК
            var settingsTab = new ShellContent
            {
                Title = "Настройки",
                Icon = "settings.png", // Если нет иконки, Shell поставит по умолчанию
                Route = "SettingsTab",
                Content = new SettingsView(new AppSettingsViewModel())
            };

            var accountTab = new ShellContent
            {
                Title = "Мой аккаунт",
                Icon = "person.png", // Если нет иконки, Shell поставит по умолчанию
                Route = nameof(AccountView),
                Content = new AccountView()
            };

            Items.Add(clientsTab);
            Items.Add(coponsTab);
            Items.Add(scannerTab);
            Items.Add(settingsTab);
            Items.Add(accountTab);
        }
    }

}
