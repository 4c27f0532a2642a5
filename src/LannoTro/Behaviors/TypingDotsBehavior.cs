/*
 * Animates the attached Label by rewriting its Text as a base text plus zero to three dots,
 * advancing every 300 ms on a dispatcher timer. IsAnimating starts or stops the timer, and
 * BaseText is stored with its trailing dots stripped. Every change then goes through Render, which
 * writes to the label only while one is attached.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace LannoTro.Behaviors;

/// <summary>
/// Animates a Label's trailing dots in a 0→1→2→3 cycle while <see cref="IsAnimating"/> is true.
/// </summary>
public class TypingDotsBehavior : Behavior<Label>
{
    public static readonly BindableProperty IsAnimatingProperty =
        BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(TypingDotsBehavior), false,
            propertyChanged: OnIsAnimatingChanged);

    public static readonly BindableProperty BaseTextProperty =
        BindableProperty.Create(nameof(BaseText), typeof(string), typeof(TypingDotsBehavior), string.Empty,
            propertyChanged: OnBaseTextChanged);

    /// <summary>
    /// Set only between attach and detach. StartAnimation and Render do nothing while it is null.
    /// </summary>
    private Label? _label;
    private string _baseText = string.Empty;
    private IDispatcherTimer? _timer;
    private int _dotCount;

    public bool IsAnimating
    {
        get => (bool)GetValue(IsAnimatingProperty);
        set => SetValue(IsAnimatingProperty, value);
    }

    public string BaseText
    {
        get => (string)GetValue(BaseTextProperty);
        set => SetValue(BaseTextProperty, value);
    }

    protected override void OnAttachedTo(Label bindable)
    {
        base.OnAttachedTo(bindable);
        _label = bindable;
        if (IsAnimating)
            StartAnimation();
        Render();
    }

    protected override void OnDetachingFrom(Label bindable)
    {
        StopAnimation();
        _label = null;
        base.OnDetachingFrom(bindable);
    }

    private static void OnIsAnimatingChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not TypingDotsBehavior behavior)
            return;

        if ((bool)newValue!)
            behavior.StartAnimation();
        else
            behavior.StopAnimation();
    }

    private static void OnBaseTextChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not TypingDotsBehavior behavior)
            return;

        // Trailing dots are stripped so they don't stack with the animated ones: "Typing..." is
        // stored as "Typing". Null becomes empty.
        behavior._baseText = ((string?)newValue ?? string.Empty).TrimEnd('.');
        behavior.Render();
    }

    private void StartAnimation()
    {
        if (_label is null)
            return;

        // Stopping any running timer first means a repeated start never leaves a second timer
        // ticking. The count restarts at zero.
        StopTimer();
        _dotCount = 0;

        _timer = Application.Current?.Dispatcher.CreateTimer();
        if (_timer is null)
            return;

        _timer.Interval = TimeSpan.FromMilliseconds(300);
        _timer.Tick += (_, _) =>
        {
            // Wraps 3 back to 0, so the suffix cycles "", ".", "..", "..." and repeats.
            _dotCount = (_dotCount + 1) % 4;
            Render();
        };
        _timer.Start();
    }

    private void StopAnimation()
    {
        StopTimer();
        Render();
    }

    private void StopTimer()
    {
        _timer?.Stop();
        _timer = null;
    }

    private void Render()
    {
        if (_label is null)
            return;

        // A non-null timer acts as the animating flag. "Typing" renders as "Typing ." at count 1
        // and as "Typing " at count 0, and as plain "Typing" once stopped.
        _label.Text = _timer is not null
            ? _baseText + " " + new string('.', _dotCount)
            : _baseText;
    }
}
