using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class NavigationChromeService : INavigationChromeService
    {
        private bool _isPostLoginPhase;
        private readonly IIdleService _idleService;

        public NavigationChromeService(IIdleService idleService) => _idleService = idleService;

        public bool ShowBottomBar { get; private set; }

        public event Action? ChromeChanged;

        public event Action? LayoutPreferencesChanged;

        public void RaiseLayoutPreferencesChanged() => LayoutPreferencesChanged?.Invoke();

        public bool IsPostLoginPhase
        {
            get => _isPostLoginPhase;
            set
            {
                // Setting the same value again does not call SetEnabled or raise ChromeChanged.
                if (_isPostLoginPhase == value) return;
                _isPostLoginPhase = value;
                _idleService.SetEnabled(value); // the idle logout runs only while signed in
                ChromeChanged?.Invoke();
            }
        }

        public void UpdateSize(double width, double height)
        {
            // Logica: La bottom bar è SEMPRE visibile su Phone o Orientamento Portrait su Tablet.
            // Su Tablet in modalità Landscape e sugli altri dispositivi la bottom bar viene nascosta.
            var isPortraitOrPhone = DeviceInfo.Idiom == DeviceIdiom.Phone ||
                                   (DeviceInfo.Idiom == DeviceIdiom.Tablet && height >= width);

            // Raised only when visibility flips, because size updates arrive often. On a tablet,
            // 800x1200 shows the bar and 1200x800 hides it. A square screen counts as portrait.
            if (isPortraitOrPhone != ShowBottomBar)
            {
                ShowBottomBar = isPortraitOrPhone;
                ChromeChanged?.Invoke();
            }
        }
    }
}
