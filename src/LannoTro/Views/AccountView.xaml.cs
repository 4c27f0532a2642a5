/*
 * Builds the account page's visual tree in code and binds its fields to an AccountViewModel set as
 * the binding context. Each colour is taken from a light and a dark resource key, looked up first
 * in the page's resources and then in the application's. When the page loads, the form data is
 * reset. When it unloads, the scroll position and the bottom bar are reset. Scrolling the form
 * collapses or expands the bottom bar. The PUK and delete actions go through tap handlers to the
 * view model, and deletion only runs after the user confirms it.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class AccountView : AppContentPage
{
    private ScrollView RootScrollView;
    private VerticalStackLayout FormContent;
    private Grid RequestPukTapArea;
    private Label RequestPukLabel;
    private Grid DeleteAccountTapArea;
    private Label DeleteAccountLabel;

    public AccountView(AccountViewModel viewModel)
    {
        InitializeComponent();
        // The context is assigned before BindingContextChanged is subscribed, so this first
        // assignment does not call ResetForm; the initial load is left to Loaded.
        BindingContext = viewModel;
        BindingContextChanged += OnBindingContextChanged;
        Loaded += OnViewLoaded;
        Unloaded += OnViewUnloaded;
        // This is subscribed only after InitializeComponent, because that method is what assigns
        // RootScrollView.
        RootScrollView?.Scrolled += OnRootScrollViewScrolled;
    }

    /// <summary>
    /// Builds the page top-down: a rounded border holds the scroll view, and the scroll view holds
    /// a width-limited stack of caption and field sections, an info grid and an actions grid. In
    /// the split flag, both images fill the 28 by 18 area. The language flag is clipped to the
    /// lower-right triangle and the country flag to the upper-left one, so together they show one
    /// flag diagonally halved.
    /// </summary>
    [MemberNotNull(nameof(RootScrollView), nameof(FormContent), nameof(RequestPukTapArea),
        nameof(RequestPukLabel), nameof(DeleteAccountTapArea), nameof(DeleteAccountLabel))]
    private void InitializeComponent()
    {
        var rootBorder = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 30 },
            Margin = new Thickness(5),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        SetThemeResource(rootBorder, VisualElement.BackgroundColorProperty, "Surface2Light", "Surface2Dark");

        RootScrollView = new ScrollView
        {
            VerticalOptions = LayoutOptions.Fill
        };

        FormContent = new VerticalStackLayout
        {
            Padding = new Thickness(28, 32),
            Spacing = 18,
            MinimumWidthRequest = 260,
            MaximumWidthRequest = 420,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center
        };

        // Account icon
        var accountIcon = new Label
        {
            Text = "\uF007",
            FontFamily = "AwesomeFontSolid",
            FontSize = 34,
            HorizontalOptions = LayoutOptions.Center
        };
        SetThemeResource(accountIcon, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");
        FormContent.Children.Add(accountIcon);

        // Username
        var usernameSection = new VerticalStackLayout { Spacing = 4 };
        usernameSection.Children.Add(CreateCaption("UI_UsernameFieldLabel"));
        var usernameBorder = CreateFieldBorder();
        var usernameEntry = new BorderlessEntry
        {
            IsReadOnly = true,
            VerticalOptions = LayoutOptions.Center
        };
        usernameEntry.SetBinding(Entry.TextProperty, new Binding("Username"));
        SetThemeResource(usernameEntry, Entry.TextColorProperty, "TextMutedLight", "TextMutedDark");
        usernameBorder.Content = usernameEntry;
        usernameSection.Children.Add(usernameBorder);
        FormContent.Children.Add(usernameSection);

        // Password
        var passwordSection = new VerticalStackLayout { Spacing = 4 };
        passwordSection.Children.Add(CreateCaption("UI_PasswordFieldLabel"));
        var passwordBorder = CreateFieldBorder();
        var passwordGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        var passwordEntry = new BorderlessEntry
        {
            IsPassword = true,
            IsReadOnly = true,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(passwordEntry, 0);
        passwordEntry.SetBinding(Entry.TextProperty, new Binding("PasswordMask"));
        SetThemeResource(passwordEntry, Entry.TextColorProperty, "TextMutedLight", "TextMutedDark");
        passwordGrid.Children.Add(passwordEntry);

        var editPasswordArea = new Grid
        {
            WidthRequest = 34,
            Background = Brush.Transparent
        };
        Grid.SetColumn(editPasswordArea, 1);
        var editPasswordTap = new TapGestureRecognizer();
        editPasswordTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EditPasswordCommand"));
        editPasswordArea.GestureRecognizers.Add(editPasswordTap);
        editPasswordArea.Children.Add(CreateEditIcon());
        passwordGrid.Children.Add(editPasswordArea);

        passwordBorder.Content = passwordGrid;
        passwordSection.Children.Add(passwordBorder);
        FormContent.Children.Add(passwordSection);

        // Mobile number
        var phoneSection = new VerticalStackLayout { Spacing = 4 };
        phoneSection.Children.Add(CreateCaption("UI_MobileNumberFieldLabel"));
        var phoneBorder = CreateFieldBorder();
        var phoneGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 6
        };

        var flagArea = new Grid
        {
            WidthRequest = 28,
            HeightRequest = 18,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(flagArea, 0);
        flagArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDataLoaded"));

        var singleFlag = new Image { Aspect = Aspect.AspectFill };
        singleFlag.SetBinding(Image.SourceProperty, new Binding("FlagLink"));
        singleFlag.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSingleFlag"));
        flagArea.Children.Add(singleFlag);

        var splitFlag = new Grid();
        splitFlag.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSplitFlag"));

        var languageFlag = new Image
        {
            Aspect = Aspect.AspectFill,
            Clip = CreatePathGeometry("M 0,18 L 28,18 L 28,0 Z")
        };
        languageFlag.SetBinding(Image.SourceProperty, new Binding("LanguageFlagLink"));
        splitFlag.Children.Add(languageFlag);

        var countryFlag = new Image
        {
            Aspect = Aspect.AspectFill,
            Clip = CreatePathGeometry("M 0,0 L 28,0 L 0,18 Z")
        };
        countryFlag.SetBinding(Image.SourceProperty, new Binding("FlagLink"));
        splitFlag.Children.Add(countryFlag);

        flagArea.Children.Add(splitFlag);
        phoneGrid.Children.Add(flagArea);

        var phoneEntry = new BorderlessEntry
        {
            IsReadOnly = true,
            CursorPosition = 0,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(phoneEntry, 1);
        phoneEntry.SetBinding(Entry.TextProperty, new Binding("PhoneDisplay"));
        SetThemeResource(phoneEntry, Entry.TextColorProperty, "TextMutedLight", "TextMutedDark");
        phoneGrid.Children.Add(phoneEntry);

        var editPhoneArea = new Grid
        {
            WidthRequest = 40,
            HeightRequest = 40,
            Margin = new Thickness(6, 0, 0, 0),
            Background = Brush.Transparent
        };
        Grid.SetColumn(editPhoneArea, 2);
        var editPhoneTap = new TapGestureRecognizer();
        editPhoneTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EditPhoneCommand"));
        editPhoneArea.GestureRecognizers.Add(editPhoneTap);
        editPhoneArea.Children.Add(CreateEditIcon());
        phoneGrid.Children.Add(editPhoneArea);

        phoneBorder.Content = phoneGrid;
        phoneSection.Children.Add(phoneBorder);
        FormContent.Children.Add(phoneSection);

        // Registration date and language
        var infoGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 24
        };

        var registrationSection = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(registrationSection, 0);
        registrationSection.Children.Add(CreateCaption("UI_RegistrationDateFieldLabel"));
        registrationSection.Children.Add(CreateValueLabel("RegistrationDate"));
        infoGrid.Children.Add(registrationSection);

        var languageSection = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(languageSection, 1);
        languageSection.Children.Add(CreateCaption("UI_LanguageText"));
        languageSection.Children.Add(CreateValueLabel("UserLanguage"));
        infoGrid.Children.Add(languageSection);

        FormContent.Children.Add(infoGrid);

        // Actions
        var actionsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 16
        };

        RequestPukTapArea = new Grid
        {
            MinimumHeightRequest = 44,
            Background = Brush.Transparent
        };
        Grid.SetColumn(RequestPukTapArea, 0);
        var requestPukTap = new TapGestureRecognizer();
        requestPukTap.Tapped += OnRequestPukTapArea_Tapped;
        RequestPukTapArea.GestureRecognizers.Add(requestPukTap);

        var requestPukContent = CreateActionStack();
        var requestPukIcon = CreateActionIcon("\uE4D1");
        SetThemeResource(requestPukIcon, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");
        requestPukContent.Children.Add(requestPukIcon);
        RequestPukLabel = CreateActionLabel("UI_RequestPukLinkText");
        SetThemeResource(RequestPukLabel, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");
        requestPukContent.Children.Add(RequestPukLabel);
        RequestPukTapArea.Children.Add(requestPukContent);
        actionsGrid.Children.Add(RequestPukTapArea);

        DeleteAccountTapArea = new Grid
        {
            MinimumHeightRequest = 44,
            Background = Brush.Transparent
        };
        Grid.SetColumn(DeleteAccountTapArea, 1);
        DeleteAccountTapArea.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsDeleteAccountEnabled"));
        var deleteAccountTap = new TapGestureRecognizer();
        deleteAccountTap.Tapped += OnDeleteAccountTapArea_Tapped;
        DeleteAccountTapArea.GestureRecognizers.Add(deleteAccountTap);

        var deleteAccountContent = CreateActionStack();
        var deleteAccountIcon = CreateActionIcon("\uF506");
        SetThemeResource(deleteAccountIcon, Label.TextColorProperty, "DangerLight", "DangerDark");
        deleteAccountContent.Children.Add(deleteAccountIcon);
        DeleteAccountLabel = CreateActionLabel("UI_DeleteAccountLinkText");
        SetThemeResource(DeleteAccountLabel, Label.TextColorProperty, "DangerLight", "DangerDark");
        deleteAccountContent.Children.Add(DeleteAccountLabel);
        DeleteAccountTapArea.Children.Add(deleteAccountContent);
        actionsGrid.Children.Add(DeleteAccountTapArea);

        FormContent.Children.Add(actionsGrid);

        RootScrollView.Content = FormContent;
        rootBorder.Content = RootScrollView;
        SetValue(AppContentPage.PageContentProperty, rootBorder);
    }

    private Label CreateCaption(string key)
    {
        var label = new Label { FontSize = 11 };
        // The caption text comes from the translation binding rather than a fixed string.
        label.SetBinding(Label.TextProperty, Translate(key));
        SetThemeResource(label, Label.TextColorProperty, "TextSecondaryLight", "TextSecondaryDark");
        return label;
    }

    private Label CreateValueLabel(string path)
    {
        var label = new Label
        {
            FontSize = 14,
            HeightRequest = 44,
            VerticalTextAlignment = TextAlignment.Center
        };
        // The path is resolved against the page's binding context, the view model.
        label.SetBinding(Label.TextProperty, new Binding(path));
        SetThemeResource(label, Label.TextColorProperty, "TextMutedLight", "TextMutedDark");
        return label;
    }

    private Border CreateFieldBorder()
    {
        // The same width bounds as FormContent keep every field as wide as the form.
        var border = new Border
        {
            StrokeThickness = 1.5,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Padding = new Thickness(12, 0),
            HeightRequest = 44,
            MinimumWidthRequest = 260,
            MaximumWidthRequest = 420
        };
        SetThemeResource(border, VisualElement.BackgroundColorProperty, "Surface2Light", "Surface2Dark");
        SetThemeResource(border, Border.StrokeProperty, "BorderStrongLight", "BorderStrongDark");
        return border;
    }

    private Label CreateEditIcon()
    {
        var icon = new Label
        {
            Text = "\uF303",
            FontFamily = "AwesomeFontSolid",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        SetThemeResource(icon, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");
        return icon;
    }

    private static VerticalStackLayout CreateActionStack()
    {
        // InputTransparent lets taps on the icon and label reach the gesture recognizer on the
        // enclosing tap area.
        return new VerticalStackLayout
        {
            Spacing = 6,
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
    }

    private static Label CreateActionIcon(string glyph)
    {
        return new Label
        {
            Text = glyph,
            FontFamily = "AwesomeFontSolid",
            FontSize = 26,
            HorizontalOptions = LayoutOptions.Center
        };
    }

    private Label CreateActionLabel(string key)
    {
        var label = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center
        };
        label.SetBinding(Label.TextProperty, Translate(key));
        return label;
    }

    private static PathGeometry CreatePathGeometry(string data)
    {
        return new PathGeometry
        {
            Figures = (PathFigureCollection)new PathFigureCollectionConverter().ConvertFromInvariantString(data)!
        };
    }

    private BindingBase Translate(string key)
    {
        var extension = new TranslateExtension { Key = key };
        // Calls the markup extension directly to obtain the same binding that XAML would produce
        // for this key.
        return extension.ProvideValue(new XamlServiceProvider(this));
    }

    private object Resource(string key)
    {
        // Page-level resources win over application ones. A key missing from both makes the
        // application dictionary's indexer throw.
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current!.Resources[key];
    }

    private void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
    {
        // SetAppTheme applies the value for the current theme and switches it when the system
        // theme changes.
        target.SetAppTheme<object>(property, Resource(lightKey), Resource(darkKey));
    }

    private double _lastScrollY;

    /// <summary>A view model given after construction loads its account data at once.</summary>
    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        (BindingContext as AccountViewModel)?.ResetForm();
    }

    /// <summary>Reloads the account data each time the page is shown.</summary>
    private void OnViewLoaded(object? sender, EventArgs e)
    {
        (BindingContext as AccountViewModel)?.ResetForm();
    }

    private void OnViewUnloaded(object? sender, EventArgs e)
    {
        // Zeroing this makes the first scroll after the next display compare against the top.
        _lastScrollY = 0;
        _ = RootScrollView.ScrollToAsync(0, 0, false);
        ExpandBottomBar(false);
    }

    /// <summary>Collapses the bottom bar while scrolling down the form and restores it when scrolling up.</summary>
    private void OnRootScrollViewScrolled(object? sender, ScrolledEventArgs e)
    {
        // A move from 100 to 140 collapses the bar if it is shown, and a move from 140 to 100
        // expands it if it is collapsed. An unchanged offset does neither.
        if (e.ScrollY > _lastScrollY && !IsBottomBarCollapsed)
            CollapseBottomBar();
        else if (e.ScrollY < _lastScrollY && IsBottomBarCollapsed)
            ExpandBottomBar();

        // The last offset is recorded on every event so that each comparison uses only the latest
        // movement.
        _lastScrollY = e.ScrollY;
    }

    private async void OnRequestPukTapArea_Tapped(object? sender, TappedEventArgs e)
    {
        if (BindingContext is AccountViewModel viewModel)
            await viewModel.RequestPukAsync();
    }

    private async void OnDeleteAccountTapArea_Tapped(object? sender, TappedEventArgs e)
    {
        // The enabled flag is checked again here, so a tap never opens the dialog while deletion
        // is disabled.
        if (BindingContext is not AccountViewModel viewModel || !viewModel.IsDeleteAccountEnabled)
            return;

        var confirmed = await DisplayAlertAsync(
            ObleVex.Core.Languages.Language.UI_DeleteAccountConfirmTitleText,
            ObleVex.Core.Languages.Language.UI_DeleteAccountWarningText,
            ObleVex.Core.Languages.Language.UI_YesUpperText,
            ObleVex.Core.Languages.Language.UI_NoUpperText);

        // Only the yes button returns true, so cancelling leaves the account untouched.
        if (confirmed)
            await viewModel.DeleteAccountAsync();
    }
}
