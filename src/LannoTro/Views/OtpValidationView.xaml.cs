using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using LannoTro.Services;
using LannoTro.Controls;
using LannoTro.ViewModels;


namespace LannoTro.Views;

public partial class OtpValidationView : AppContentPage
{
	// --- Constantes ---
	private const double OtpBoxSpacing = 6;
	/// <summary>
	/// Must equal the number of Char/Box controls wired in the constructor, since UpdateBoxes
	/// indexes both arrays from 0 to OtpBoxCount - 1 and fewer entries would throw.
	/// </summary>
	private const int OtpBoxCount = 8;
	private const double MaxOtpBoxWidth = 40;
	private const double MinOtpBoxWidth = 28;

	// --- Champs ---
	private readonly OtpValidationViewModel _viewModel;
	private Label[] _charLabels = Array.Empty<Label>();
	private Border[] _charBoxes = Array.Empty<Border>();
	private IDispatcherTimer? _resizeFocusRestoreTimer;

	public OtpValidationView(OtpValidationViewModel viewModel)
	{
		InitializeComponent();

		_viewModel = viewModel;
		// Array order is display order: character i of the code is drawn in label i and box i.
		_charLabels = new[] { Char0, Char1, Char2, Char3, Char4, Char5, Char6, Char7 };
		_charBoxes = new[] { Box0, Box1, Box2, Box3, Box4, Box5, Box6, Box7 };

		// Paints all eight boxes as empty placeholders and greys the button before the view model
		// is bound, so nothing shows platform defaults.
		UpdateBoxes(string.Empty);
		UpdateVerifyButtonColors(false);
		BindingContext = viewModel;

		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		_viewModel.RequestUnfocusKeyboard += () => HiddenEntry.Unfocus();
		SizeChanged += OnPageSizeChanged;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Initialisation à la demande (activation explicite plutôt que lifecycle d'AppShell).
		_viewModel.InitializeForActivation();
		KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
		// Focus only takes effect once the entry has a platform handler. Otherwise it is deferred
		// to HandlerChanged, whose handler detaches itself and so focuses once.
		if (HiddenEntry.Handler is not null)
			Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(5), () => HiddenEntry.Focus());
		else
			HiddenEntry.HandlerChanged += OnHiddenEntryHandlerChanged;
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
		// Countdown and SMS listening stop whenever the page is hidden. InitializeForActivation
		// runs again on the next appearance.
		_viewModel.StopCountdown();
		_viewModel.StopSmsListening();
		// Stops a pending debounce tick so focus is not pulled back to a page that has gone.
		_resizeFocusRestoreTimer?.Stop();
	}

	// --- Gestionnaires d'événements ---
	private void OnPageSizeChanged(object? sender, EventArgs e)
	{
		UpdateOtpBoxSizes(); // Met à jour immédiatement — responsive.
		// Retour du focus clavier au redimensionnement (desktop) : la rafale
		// d'events relance le timer à chaque passe, l'unique focus intervient après la
		// dernière via un timer unique.
		if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop) return;
		if (_resizeFocusRestoreTimer is null)
		{
			_resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
			// Without an application dispatcher there is no focus restore, but the box sizes above
			// are already updated.
			if (_resizeFocusRestoreTimer is null) return;
			_resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
			_resizeFocusRestoreTimer.IsRepeating = false;
			_resizeFocusRestoreTimer.Tick += OnResizeSettled;
		}
		_resizeFocusRestoreTimer.Stop();
		_resizeFocusRestoreTimer.Start();
	}

	private void OnResizeSettled(object? sender, EventArgs e)
	{
		if (HiddenEntry.IsReadOnly) return; // Pas de relance après une soumission (verify/resend).
		MainThread.BeginInvokeOnMainThread(() => HiddenEntry.Focus());
	}

	// Met à jour la largeur des cases selon la largeur de la page.
	// Espacement total entre les cases : OtpBoxSpacing * 7 = 42.
	private void UpdateOtpBoxSizes()
	{
		if (Width <= 0 || _charBoxes.Length == 0) return;
		// Example: Width 500 gives min(490, 420) - 56 = 364; (364 - 42) / 8 = 40.25, clamped to
		// 40. Width 300 gives 234; (234 - 42) / 8 = 24, clamped up to 28.
		var contentWidth = Math.Min(Width - 10, 420) - 56; // Largeur de contenu réelle.
		// Seven gaps for eight boxes (OtpBoxCount - 1). Update this if the box count changes.
		const double interSpacing = OtpBoxSpacing * 7;
		var boxWidth = (contentWidth - interSpacing) / OtpBoxCount;
		boxWidth = Math.Clamp(boxWidth, MinOtpBoxWidth, MaxOtpBoxWidth);
		foreach (var box in _charBoxes)
		{
			box.WidthRequest = boxWidth;
			// A 40 wide box becomes 48 high, a 28 wide box becomes 33.6 high.
			box.HeightRequest = boxWidth * 1.2; // Ratio 40×48.
		}
	}

	// Bascule formulaire centré ↔ contenu en haut quand le clavier s'ouvre.
	// Padding en dp, pas en px.
	private void OnKeyboardHeightChanged(double heightDp)
	{
		// Layout and padding are changed on the main thread because they are UI properties.
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			var visible = heightDp > 0;
			FormContent.VerticalOptions = visible ? LayoutOptions.Start : LayoutOptions.Center;
			// Bottom padding equal to the keyboard height lets the boxes scroll clear of it. It is
			// reset to 0 when the keyboard hides.
			RootScrollView.Padding = new Thickness(0, 0, 0, visible ? heightDp : 0);
			if (visible)
				await RootScrollView.ScrollToAsync(OtpBoxesGrid, ScrollToPosition.Start, true);
		});
	}

	private void OnHiddenEntryHandlerChanged(object? sender, EventArgs e)
	{
		HiddenEntry.HandlerChanged -= OnHiddenEntryHandlerChanged;
		HiddenEntry.Focus();
	}

	private void OnHiddenEntry_Completed(object? sender, EventArgs e)
	{
		// L'utilisateur a validé la saisie via le clavier.
		if (_viewModel.VerificationCommand.CanExecute(null))
			_viewModel.VerificationCommand.Execute(null);
	}

	private void OnCodeChanged(object? sender, TextChangedEventArgs e)
	{
		var text = e.NewTextValue ?? string.Empty;
		UpdateBoxes(text);
		// While busy, SetBusyState owns the button colours; repainting here would overwrite them.
		if (!_viewModel.IsBusy)
			UpdateVerifyButtonColors(_viewModel.IsFormValid);
	}

	private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(OtpValidationViewModel.IsBusy))
			SetBusyState(_viewModel.IsBusy);
	}

	private void OnOtpBoxesGrid_Tapped(object? sender, TappedEventArgs e)
		=> HiddenEntry.Focus();

	// Force les couleurs du bouton « Valider » à l'état occupé : les brosses
	// Windows ButtonDisabledBackgroundThemeBrush/ButtonDisabledForegroundThemeBrush sont
	// opaques et peu lisibles sur le fond d'écran animé. IsEnabled est géré
	// par MAUI, les couleurs sont forcées par-dessus.
	private void SetBusyState(bool isBusy)
	{
		VerifyBusyIndicator.IsVisible = isBusy;
		VerifyBusyIndicator.IsRunning = isBusy;
		// In the not-busy branch below, UpdateVerifyButtonColors sets IsEnabled again from form
		// validity, so leaving busy can still leave the button disabled.
		VerifyButton.IsEnabled = !isBusy;
		if (isBusy)
		{
			VerifyButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
			VerifyButton.TextColor = Token("TextMutedLight", "TextMutedDark");
		}
		else
		{
			UpdateVerifyButtonColors(_viewModel.IsFormValid);
		}

		// Read-only while busy also stops OnResizeSettled from refocusing the entry.
		HiddenEntry.IsReadOnly = isBusy;
		ResendTapArea.IsEnabled = !isBusy;
		AbandonTapArea.IsEnabled = !isBusy;
		LostPhoneTapArea.IsEnabled = !isBusy;
		AbandonLabel.TextColor = isBusy
			? Token("TextMutedLight", "TextMutedDark")
			: Token("TextSecondaryLight", "TextSecondaryDark");
	}

	private void UpdateBoxes(string text)
	{
		for (int i = 0; i < OtpBoxCount; i++)
		{
			if (i >= text.Length)
			{
				// Positions past the typed length show "?"; characters beyond the eighth are never
				// drawn.
				_charLabels[i].Text = "?";
				_charLabels[i].TextColor = Token("TextMutedLight", "TextMutedDark");
				_charBoxes[i].Stroke = Token("FocusLight", "FocusDark");
				continue;
			}

			var c = text[i];
			// Only ASCII letters and digits count as valid. Anything else is still shown, in the
			// danger colour.
			bool isValid = char.IsLetterOrDigit(c) && c < 128;
			// Upper-casing affects only the display, not the entry text.
			_charLabels[i].Text = c.ToString().ToUpperInvariant();
			_charLabels[i].TextColor = isValid
				? Token("TextPrimaryLight", "TextPrimaryDark")
				: Token("DangerLight", "DangerDark");
			_charBoxes[i].Stroke = isValid
				? Token("AccentLight", "AccentDark")
				: Token("DangerLight", "DangerDark");
		}
	}

	// Force les couleurs même à l'état désactivé — le thème colorait texte
	// et bordure en gris, peu lisibles sur fond d'écran animé.
	private void UpdateVerifyButtonColors(bool isValid)
	{
		VerifyButton.BackgroundColor = isValid
			? Token("AccentLight", "AccentDark")
			: Token("ButtonDisabledLight", "ButtonDisabledDark");
		VerifyButton.TextColor = isValid
			? Token("OnAccentLight", "OnAccentDark")
			: Token("TextMutedLight", "TextMutedDark");
		VerifyButton.IsEnabled = isValid;
	}

	/// <summary>
	/// Resolves the theme once per call, so colours already assigned do not follow a later theme
	/// switch until repainted. A missing key throws.
	/// </summary>
	private static Color Token(string lightKey, string darkKey)
		=> (Color)Application.Current!.Resources[Application.Current.RequestedTheme == AppTheme.Dark
			? darkKey
			: lightKey];
}
