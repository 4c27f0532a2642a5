/*
 * Adds an attached property that checks the characters typed into any InputView. A mode other than
 * Any hooks TextChanged, and each change tests the whole new text against the mode. The text is
 * never altered; a violation only shows a snackbar through IAlertService. Per-field state decides
 * when that message appears: at once on entering an invalid state, then at most once every four
 * seconds while the text stays invalid.
 */
using System.Runtime.CompilerServices;
using LannoTro.Services;
namespace LannoTro.Controls;

public static class InputRules
{
    public static readonly BindableProperty AllowedCharactersProperty = BindableProperty.CreateAttached(
        "AllowedCharacters",
        typeof(AllowedCharacters),
        typeof(InputRules),
        AllowedCharacters.Any,
        propertyChanged: OnAllowedCharactersChanged);

    public static AllowedCharacters GetAllowedCharacters(BindableObject view)
        => (AllowedCharacters)view.GetValue(AllowedCharactersProperty);

    public static void SetAllowedCharacters(BindableObject view, AllowedCharacters value)
        => view.SetValue(AllowedCharactersProperty, value);

    private static void OnAllowedCharactersChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not InputView input)
            return;

        // Unsubscribing first keeps at most one handler per field when the mode changes
        // repeatedly; switching back to Any leaves none.
        input.TextChanged -= OnTextChanged;

        if ((AllowedCharacters)newValue != AllowedCharacters.Any)
            input.TextChanged += OnTextChanged;
    }

    private static void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not InputView input)
            return;

        var mode = GetAllowedCharacters(input);
        var isViolation = !IsAllowed(e.NewTextValue, mode);

        // The weak table ties the state to the field without keeping the field alive.
        var state = States.GetOrCreateValue(input);
        // For example, valid then invalid text shows the message at once. Further invalid edits 2
        // s later are skipped (2 < 4), and one at 5 s shows it again. Valid text resets
        // WasInvalid, so the next violation shows immediately.
        var crossedIntoViolation = isViolation && !state.WasInvalid;
        state.WasInvalid = isViolation;

        if (!isViolation)
            return;

        var now = DateTime.UtcNow;
        if (!crossedIntoViolation && now - state.LastShownUtc < RepeatInterval)
            return;

        state.LastShownUtc = now;
        // The task is discarded; ShowAsync catches its own exceptions.
        _ = ShowAsync(mode, input);
    }

    private static bool IsAllowed(string? text, AllowedCharacters mode)
    {
        // Null or empty text always passes, so clearing a field never warns.
        if (string.IsNullOrEmpty(text))
            return true;

        foreach (var c in text)
        {
            // Only ASCII ranges count, so accented or other non-ASCII letters fail the letter
            // modes.
            var ok = mode switch
            {
                AllowedCharacters.Digits => c is >= '0' and <= '9',
                AllowedCharacters.LettersDigits => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9',
                AllowedCharacters.LettersDigitsDash => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '-',
                _ => true
            };

            if (!ok)
                return false;
        }

        return true;
    }

    private static readonly TimeSpan RepeatInterval = TimeSpan.FromSeconds(4);
    private static readonly ConditionalWeakTable<InputView, FieldState> States = new();

    private sealed class FieldState
    {
        public bool WasInvalid;
        public DateTime LastShownUtc = DateTime.MinValue;
    }

    private static async Task ShowAsync(AllowedCharacters mode, InputView view)
    {
        // Every exception, including a failed service lookup, is swallowed so the discarded task
        // never faults.
        try
        {
            // The service is resolved when the message is shown; if none is registered, nothing is
            // shown.
            var alert = Microsoft.Maui.IPlatformApplication.Current?.Services
                .GetService(typeof(IAlertService)) as IAlertService;
            if (alert is null)
                return;

            var message = mode switch
            {
                AllowedCharacters.Digits => ObleVex.Core.Languages.Language.UI_InvalidCharsDigitsText,
                AllowedCharacters.LettersDigits => ObleVex.Core.Languages.Language.UI_InvalidCharsLettersDigitsText,
                AllowedCharacters.LettersDigitsDash => ObleVex.Core.Languages.Language.UI_InvalidCharsLettersDigitsDashText,
                _ => ObleVex.Core.Languages.Language.UI_InvalidCharsGenericText
            };

            // An anchor view is passed only on Android; other platforms get null.
            var anchor = DeviceInfo.Platform == DevicePlatform.Android ? view : null;
            await alert.ShowInputErrorSnackbar(message, 4, anchor);
        }
        catch
        {
        }
    }
}
