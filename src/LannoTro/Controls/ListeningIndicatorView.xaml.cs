
/*
 * Runs a looping listening animation while the view has a platform handler. The ear icon pulses in
 * scale, and three wave elements slide right while fading in and out, each starting 260 ms after
 * the previous one. Gaining a handler starts the loops under a fresh cancellation token. Losing it
 * cancels the token, stops running animations and resets scale, opacity and offset.
 */
namespace LannoTro.Controls;

public partial class ListeningIndicatorView : ContentView
{
	/// <summary>
	/// One wave pass lasts 800 ms, split into a 400 ms fade-in and a 400 ms fade-out.
	/// </summary>
	private const uint WaveTravelMs = 800u;
	private const int WaveStaggerMs = 260;

	private CancellationTokenSource? _cts;

	/// <summary>
	/// Creates a new <see cref="ListeningIndicatorView"/> instance.
	/// </summary>
	public ListeningIndicatorView()
	{
		InitializeComponent();
		HandlerChanged += OnHandlerChanged;
	}

	private void OnHandlerChanged(object? sender, EventArgs e)
	{
		if (Handler is null)
		{
			StopAnimations();
			return;
		}
		StartAnimations();
	}

	private void StartAnimations()
	{
		// Stopping first keeps an earlier set of loops from running beside the new one when the
		// handler changes again.
		StopAnimations();
		_cts = new CancellationTokenSource();
		var ct = _cts.Token;

		_ = PulseEarAsync(ct);
		_ = AnimateWaveAsync(Wave1, initialDelayMs: 0, ct);
		_ = AnimateWaveAsync(Wave2, initialDelayMs: WaveStaggerMs, ct);
		_ = AnimateWaveAsync(Wave3, initialDelayMs: WaveStaggerMs * 2, ct);
	}

	private void StopAnimations()
	{
		var cts = _cts;
		_cts = null;
		if (cts is null)
			return;

		try
		{
			cts.Cancel();
		}
		finally
		{
			cts.Dispose();
		}

		EarIcon.CancelAnimations();
		Wave1.CancelAnimations();
		Wave2.CancelAnimations();
		Wave3.CancelAnimations();

		EarIcon.Scale = 1.0;
		foreach (var w in new VisualElement[] { Wave1, Wave2, Wave3 })
		{
			w.Opacity = 0.0;
			w.TranslationX = 0.0;
		}
	}

	private async Task PulseEarAsync(CancellationToken ct)
	{
		try
		{
			while (!ct.IsCancellationRequested)
			{
				await EarIcon.ScaleToAsync(1.18, 550, Easing.SinInOut);
				if (ct.IsCancellationRequested) break;
				await EarIcon.ScaleToAsync(1.0, 550, Easing.SinInOut);
			}
		}
		catch (OperationCanceledException) { }
	}

	private async Task AnimateWaveAsync(VisualElement wave, int initialDelayMs, CancellationToken ct)
	{
		try
		{
			if (initialDelayMs > 0)
				await Task.Delay(initialDelayMs, ct);

			while (!ct.IsCancellationRequested)
			{
				// Each pass restarts invisible at -10 and travels 14 units to 4.
				wave.TranslationX = -10.0;
				wave.Opacity = 0.0;

				await Task.WhenAll(
					wave.TranslateToAsync(4.0, 0.0, WaveTravelMs, Easing.Linear),
					FadeInOutAsync(wave, WaveTravelMs));
			}
		}
		catch (OperationCanceledException) { }
	}

	private static async Task FadeInOutAsync(VisualElement wave, uint totalMs)
	{
		await wave.FadeToAsync(1.0, totalMs / 2, Easing.Linear);
		await wave.FadeToAsync(0.0, totalMs / 2, Easing.Linear);
	}
}
