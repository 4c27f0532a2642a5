// Stand-in for Microsoft.Maui.Controls: Page / ContentPage (appearing and disappearing as pages are shown,
// size from the window) and the page dialogs, which write one line to standard output;
// a confirm dialog answers as the host sets it (accept unless Page.ConfirmAnswer or OBLEVEX_CONFIRM=no says otherwise).
namespace Microsoft.Maui.Controls
{
    public partial class Page : VisualElement
    {
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        /// <summary>True while the page is the one shown.</summary>
        public bool IsAppearing { get; private set; }

        /// <summary>
        /// The answer every confirm dialog gives. Null: accept, unless the environment variable
        /// OBLEVEX_CONFIRM is "no" (or "false"/"0"/"cancel").
        /// </summary>
        public static bool? ConfirmAnswer { get; set; }

        static bool Confirm()
        {
            if (ConfirmAnswer.HasValue)
                return ConfirmAnswer.Value;
            var env = Environment.GetEnvironmentVariable("OBLEVEX_CONFIRM")?.Trim().ToLowerInvariant();
            return env is not ("no" or "n" or "false" or "0" or "cancel");
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public void SendAppearing()
        {
            if (IsAppearing)
                return;
            IsAppearing = true;
            SetLoaded(true);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            if (!IsAppearing)
                return;
            IsAppearing = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the page in the window: it takes the window's size and appears.</summary>
        internal virtual void ShowIn(Window window)
        {
            if (window != null)
                Arrange(window.Width, window.Height);
            SendAppearing();
        }

        /// <summary>The page leaves the window: it disappears and is unloaded.</summary>
        internal virtual void HideFromWindow()
        {
            SendDisappearing();
            SetLoaded(false);
        }

        public Task DisplayAlertAsync(string title, string message, string cancel)
        {
            Console.WriteLine($"[alert] {title}: {message} [{cancel}]");
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel)
        {
            var answer = Confirm();
            Console.WriteLine($"[confirm] {title}: {message} [{accept}/{cancel}] -> {(answer ? accept : cancel)}");
            return Task.FromResult(answer);
        }
    }

    [ContentProperty(nameof(Content))]
    public partial class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = Bp.Create<ContentPage, View>(nameof(Content),
            changed: (b, o, n) => ((ContentPage)b).ContentChanged((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        void ContentChanged(Element oldContent, Element newContent)
        {
            RemoveLogicalChild(oldContent);
            AddLogicalChild(newContent);
        }
    }
}
