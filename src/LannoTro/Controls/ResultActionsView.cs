/*
 * Builds a right-aligned row of four action controls for one search result: three glyph buttons
 * that raise events carrying the bound result, and a download icon view that receives this view's
 * Result and DownloadCommand. Each glyph button is a Grid that stacks a label and a hidden
 * activity indicator. The SetXBusy methods swap which of the two is visible and disable the
 * button, so callers can show progress while their own work runs. The Compact property switches
 * sizes, font sizes, spacing and padding between two fixed sets through ApplySizing, which runs
 * once in the constructor and again on each change. Colours come from application resources, so
 * those keys must exist before the view is created.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Models;

namespace LannoTro.Controls;

public class ResultActionsView : ContentView
{
    /// <summary>
    /// Each change is pushed into the download icon by OnResultChanged. The tap handlers also read
    /// this value at tap time, so while it is null none of the three events is raised.
    /// </summary>
    public static readonly BindableProperty ResultProperty =
        BindableProperty.Create(
            nameof(Result),
            typeof(SearchResultItem),
            typeof(ResultActionsView),
            propertyChanged: OnResultChanged);

    /// <summary>
    /// This view never invokes the command itself; each change is passed straight to the download
    /// icon's Command.
    /// </summary>
    public static readonly BindableProperty DownloadCommandProperty =
        BindableProperty.Create(
            nameof(DownloadCommand),
            typeof(ICommand),
            typeof(ResultActionsView),
            propertyChanged: OnDownloadCommandChanged);

    /// <summary>
    /// Defaults to false, so a new view starts with 32-unit buttons, 18-point glyphs, spacing 4 and
    /// no padding.
    /// </summary>
    public static readonly BindableProperty CompactProperty =
        BindableProperty.Create(
            nameof(Compact),
            typeof(bool),
            typeof(ResultActionsView),
            false,
            propertyChanged: OnCompactChanged);

    private const double NormalButtonSize = 32;
    private const double NormalIconFontSize = 18;
    private const double NormalSpacing = 4;

    private const double CompactButtonSize = 28;
    private const double CompactIconFontSize = 15;
    private const double CompactSpacing = 2;

    /// <summary>
    /// Each button Grid holds its glyph and its busy indicator in the same cell, so the two overlap
    /// and only their visibility decides which one shows.
    /// </summary>
    private readonly Grid _metadataButton;
    private readonly Grid _tagsButton;
    private readonly Grid _deleteButton;
    private readonly Label _metadataIcon;
    private readonly Label _tagsIcon;
    private readonly Label _deleteIcon;
    private readonly ActivityIndicator _metadataBusyIndicator;
    private readonly ActivityIndicator _tagsBusyIndicator;
    private readonly ActivityIndicator _deleteBusyIndicator;
    private readonly DownloadIconView _downloadIcon;
    private readonly HorizontalStackLayout _root;

    public SearchResultItem Result
    {
        get => (SearchResultItem)GetValue(ResultProperty);
        set => SetValue(ResultProperty, value);
    }

    public ICommand DownloadCommand
    {
        get => (ICommand)GetValue(DownloadCommandProperty);
        set => SetValue(DownloadCommandProperty, value);
    }

    public bool Compact
    {
        get => (bool)GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    /// <summary>
    /// Each event receives the Result that is bound at the moment of the tap.
    /// </summary>
    public event EventHandler<SearchResultItem>? MetadataTapped;
    public event EventHandler<SearchResultItem>? TagsTapped;
    public event EventHandler<SearchResultItem>? DeleteTapped;

    public ResultActionsView()
    {
        // The resource indexer throws if a key is missing, and the cast fails if the resource is
        // not a Color. Application.Current must also be set, so the view cannot be built before
        // the app's resources are loaded.
        var metadataIconLight = (Color)Application.Current!.Resources["MetadataIconLight"];
        var metadataIconDark = (Color)Application.Current.Resources["MetadataIconDark"];
        var tagsIconLight = (Color)Application.Current.Resources["TagsIconLight"];
        var tagsIconDark = (Color)Application.Current.Resources["TagsIconDark"];
        var dangerLight = (Color)Application.Current.Resources["DangerLight"];
        var dangerDark = (Color)Application.Current.Resources["DangerDark"];

        // InputTransparent lets a tap on the glyph reach the Grid's gesture recognizer instead of
        // stopping at the label.
        _metadataIcon = new Label
        {
            Text = "\uF05A",
            FontFamily = "AwesomeFontSolid",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        // The colour follows the active app theme and switches when the theme changes. The
        // matching busy indicator reuses the same pair, so the spinner has the same colour as the
        // glyph it replaces.
        _metadataIcon.SetAppThemeColor(Label.TextColorProperty, metadataIconLight, metadataIconDark);

        _tagsIcon = new Label
        {
            Text = "\uF02C",
            FontFamily = "AwesomeFontSolid",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        _tagsIcon.SetAppThemeColor(Label.TextColorProperty, tagsIconLight, tagsIconDark);

        _deleteIcon = new Label
        {
            Text = "\uF82A",
            FontFamily = "AwesomeFontSolid",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        _deleteIcon.SetAppThemeColor(Label.TextColorProperty, dangerLight, dangerDark);

        // The indicators start hidden and stopped, and only SetButtonBusy shows them.
        _metadataBusyIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false,
            IsRunning = false,
            InputTransparent = true,
        };
        _metadataBusyIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, metadataIconLight, metadataIconDark);

        _tagsBusyIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false,
            IsRunning = false,
            InputTransparent = true,
        };
        _tagsBusyIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, tagsIconLight, tagsIconDark);

        _deleteBusyIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false,
            IsRunning = false,
            InputTransparent = true,
        };
        _deleteBusyIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, dangerLight, dangerDark);

        _metadataButton = new Grid
        {
            Children = { _metadataIcon, _metadataBusyIndicator }
        };
        var metadataTap = new TapGestureRecognizer();
        // The handler reads Result when the tap happens rather than capturing it here, so binding
        // a different item later needs no re-registration.
        metadataTap.Tapped += (s, e) =>
        {
            if (Result != null)
            {
                MetadataTapped?.Invoke(this, Result);
            }
        };
        _metadataButton.GestureRecognizers.Add(metadataTap);

        _tagsButton = new Grid
        {
            Children = { _tagsIcon, _tagsBusyIndicator }
        };
        var tagsTap = new TapGestureRecognizer();
        tagsTap.Tapped += (s, e) =>
        {
            if (Result != null)
            {
                TagsTapped?.Invoke(this, Result);
            }
        };
        _tagsButton.GestureRecognizers.Add(tagsTap);

        _deleteButton = new Grid
        {
            Children = { _deleteIcon, _deleteBusyIndicator }
        };
        var deleteTap = new TapGestureRecognizer();
        deleteTap.Tapped += (s, e) =>
        {
            if (Result != null)
            {
                DeleteTapped?.Invoke(this, Result);
            }
        };
        _deleteButton.GestureRecognizers.Add(deleteTap);

        _downloadIcon = new DownloadIconView();

        // The child order fixes the left-to-right order: metadata, tags, download, delete.
        _root = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.End,
            Children = { _metadataButton, _tagsButton, _downloadIcon, _deleteButton }
        };

        HorizontalOptions = LayoutOptions.End;
        Content = _root;

        // The propertyChanged callback does not run for Compact's default value, so without this
        // call the buttons would have no size until Compact changed. The call must come after
        // _root is created because ApplySizing sets its spacing and padding.
        ApplySizing();
    }

    public void SetMetadataBusy(bool isBusy) => SetButtonBusy(_metadataButton, _metadataIcon, _metadataBusyIndicator, isBusy);
    public void SetTagsBusy(bool isBusy) => SetButtonBusy(_tagsButton, _tagsIcon, _tagsBusyIndicator, isBusy);
    public void SetDeleteBusy(bool isBusy) => SetButtonBusy(_deleteButton, _deleteIcon, _deleteBusyIndicator, isBusy);

    /// <summary>
    /// There is no counter, so a single call with false ends the busy state even if two operations
    /// started it. The icon and the indicator are always set opposite to each other, and the button
    /// stays disabled for as long as it is busy.
    /// </summary>
    private static void SetButtonBusy(Grid button, Label icon, ActivityIndicator indicator, bool isBusy)
    {
        icon.IsVisible = !isBusy;
        indicator.IsVisible = isBusy;
        indicator.IsRunning = isBusy;
        button.IsEnabled = !isBusy;
    }

    private static void OnResultChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is ResultActionsView view)
        {
            // The `as` cast turns null into null, so clearing Result also clears the download
            // icon's result.
            view._downloadIcon.Result = newValue as SearchResultItem;
        }
    }

    private static void OnDownloadCommandChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is ResultActionsView view)
        {
            view._downloadIcon.Command = newValue as ICommand;
        }
    }

    private static void OnCompactChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is ResultActionsView view)
        {
            view.ApplySizing();
        }
    }

    /// <summary>
    /// For example, with Compact true the three buttons become 28 by 28, the glyphs 15 points, the
    /// indicators 15 by 15, the spacing 2, and the padding 4 horizontal and 3 vertical. Sizing the
    /// indicators to the font size makes the spinner cover about the same area as the glyph it
    /// replaces.
    /// </summary>
    private void ApplySizing()
    {
        var size = Compact ? CompactButtonSize : NormalButtonSize;
        var fontSize = Compact ? CompactIconFontSize : NormalIconFontSize;
        var spacing = Compact ? CompactSpacing : NormalSpacing;

        _metadataButton.WidthRequest = size;
        _metadataButton.HeightRequest = size;
        _tagsButton.WidthRequest = size;
        _tagsButton.HeightRequest = size;
        _deleteButton.WidthRequest = size;
        _deleteButton.HeightRequest = size;

        _metadataIcon.FontSize = fontSize;
        _tagsIcon.FontSize = fontSize;
        _deleteIcon.FontSize = fontSize;

        _metadataBusyIndicator.WidthRequest = fontSize;
        _metadataBusyIndicator.HeightRequest = fontSize;
        _tagsBusyIndicator.WidthRequest = fontSize;
        _tagsBusyIndicator.HeightRequest = fontSize;
        _deleteBusyIndicator.WidthRequest = fontSize;
        _deleteBusyIndicator.HeightRequest = fontSize;

        _root.Spacing = spacing;

        // Normal mode sets the padding back to zero, so switching Compact off removes the compact
        // padding instead of keeping it.
        if (Compact)
        {
            _root.Padding = new Thickness(4, 3);
        }
        else
        {
            _root.Padding = new Thickness(0);
        }
    }
}
