/*
 * Defines a MAUI top-bar control with bindable properties for the title, avatar visibility, avatar
 * initials and an avatar tap command, and it raises an event when the kebab is tapped. Each title
 * change passes through OnTitleChanged into UpdateTitleDisplay. That method moves a trailing
 * registered-trademark sign into its own label.
 */
using Microsoft.Maui.Controls;
using System;


namespace LannoTro.Controls;

public partial class TopBarView : ContentView
{


    // Bindable: Title
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(TopBarView),
            defaultValue: "ObleVex®",
            propertyChanged: OnTitleChanged);

    /// <summary>
    /// The stored value keeps any trailing mark; only the displayed text is split.
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }


    // Bindable: ShowAvatar
    public static readonly BindableProperty ShowAvatarProperty =
        BindableProperty.Create(
            nameof(ShowAvatar),
            typeof(bool),
            typeof(TopBarView),
            false);

    public bool ShowAvatar
    {
        get => (bool)GetValue(ShowAvatarProperty);
        set => SetValue(ShowAvatarProperty, value);
    }


    // Bindable: AvatarInitials
    public static readonly BindableProperty AvatarInitialsProperty =
        BindableProperty.Create(
            nameof(AvatarInitials),
            typeof(string),
            typeof(TopBarView),
            string.Empty);

    public string AvatarInitials
    {
        get => (string)GetValue(AvatarInitialsProperty);
        set => SetValue(AvatarInitialsProperty, value);
    }


    // Bindable: AvatarTappedCommand
    public static readonly BindableProperty AvatarTappedCommandProperty =
        BindableProperty.Create(
            nameof(AvatarTappedCommand),
            typeof(System.Windows.Input.ICommand),
            typeof(TopBarView));

    public System.Windows.Input.ICommand AvatarTappedCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(AvatarTappedCommandProperty);
        set => SetValue(AvatarTappedCommandProperty, value);
    }


    // Custom public event for kebab tap
    public event EventHandler? KebabTapped;


    /* Constructor
     */

    public TopBarView()
    {
        InitializeComponent();
        // The default title does not raise propertyChanged, so the labels are filled here. This
        // call must follow InitializeComponent, which creates those labels.
        UpdateTitleDisplay(Title);
    }


    // When Title changes, update the two labels
    private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is TopBarView view)
        {
            // A null title is treated as empty, so the main label goes blank and the mark is
            // hidden.
            view.UpdateTitleDisplay(newValue as string ?? string.Empty);
        }
    }

    /* Handle title display and placement
     */

    private void UpdateTitleDisplay(string text)
    {
        // Split into: "ObleVex" and "®"
        if (text.EndsWith('®'))
        {
            // For example, "Acme®" shows "Acme" with the mark label visible. A title that is only
            // "®" leaves the main label empty but still shows the mark.
            MainTitleLabel.Text = text[..^1];   // remove trailing ®
            TrademarkLabel.IsVisible = true;
        }
        else
        {
            MainTitleLabel.Text = text;
            // This hides a mark left visible by an earlier title that ended in ®.
            TrademarkLabel.IsVisible = false;
        }
    }


    /* Centralized tap event handling
     */

    private void OnKebabTapped(object? sender, TappedEventArgs e)
    {
        // The control itself is the sender. Nothing happens if no handler is subscribed.
        KebabTapped?.Invoke(this, EventArgs.Empty);
    }

}
