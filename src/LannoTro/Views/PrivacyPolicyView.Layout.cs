/*
 * Builds the privacy-policy screen in code: a rounded, theme-colored border wraps a scroll view
 * holding a header, an introduction, seven translated paragraphs, an acceptance checkbox, a
 * continue button overlaid by a busy indicator, and a cancel link. Text comes from translation
 * bindings, and colors come from light/dark resource pairs. The checkbox, button and cancel tap
 * bind to binding-context properties by name.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using LannoTro.ViewModels;
using LannoTro.Controls;

namespace LannoTro.Views;

public partial class PrivacyPolicyView : AppContentPage
{
    private ScrollView MainScrollView;
    private CheckBox PrivacyCheckBox;
    private Button ContinueButton;
    private ActivityIndicator ContinueBusyIndicator;
    private Label AbandonLabel;

    public PrivacyPolicyView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        var border = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 30 },
            Margin = new Thickness(5),
            Padding = new Thickness(20),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        SetThemeResource(border, VisualElement.BackgroundColorProperty, "Surface2Light", "Surface2Dark");

        MainScrollView = new ScrollView { Margin = new Thickness(20) };

        var content = new VerticalStackLayout
        {
            Spacing = 8,
            Margin = new Thickness(20),
            HorizontalOptions = LayoutOptions.Fill
        };

        // Header with icon and title
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(10)),
                new ColumnDefinition(GridLength.Star))
        };
        var headerIconSource = new FontImageSource
        {
            FontFamily = "AwesomeFontSolid",
            Glyph = "\uE447"
        };
        SetThemeResource(headerIconSource, FontImageSource.ColorProperty, "AccentStrongLight", "AccentStrongDark");
        var headerIcon = new Image
        {
            WidthRequest = 30,
            HeightRequest = 30,
            VerticalOptions = LayoutOptions.Center,
            Source = headerIconSource
        };
        header.Children.Add(headerIcon);
        var headerTitle = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 22,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(headerTitle, 2);
        headerTitle.SetBinding(Label.TextProperty, Translate("UI_PrivacyPolicyText"));
        SetThemeResource(headerTitle, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");
        header.Children.Add(headerTitle);
        content.Children.Add(header);

        // Introduction
        var introduction = new VerticalStackLayout { Padding = new Thickness(15, 0) };
        introduction.Children.Add(CreateBodyLabel("PrivacyPolicy_Paragraph_Introduction_Text"));
        content.Children.Add(introduction);

        // Policy paragraphs
        for (var paragraph = 1; paragraph <= 7; paragraph++)
        {
            content.Children.Add(CreateParagraph(
                $"PrivacyPolicy_Paragraph_{paragraph}_Title",
                $"PrivacyPolicy_Paragraph_{paragraph}_Text"));
        }

        // Terms acceptance
        var acceptance = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10,
            Padding = new Thickness(15, 20, 15, 10)
        };
        PrivacyCheckBox = new CheckBox
        {
            Scale = 1.2,
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(PrivacyCheckBox, 0);
        PrivacyCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("PrivacyAccepted"));
        SetThemeResource(PrivacyCheckBox, CheckBox.ColorProperty, "AccentStrongLight", "AccentStrongDark");
        acceptance.Children.Add(PrivacyCheckBox);
        var acceptanceLabel = CreateBodyLabel("UI_TermsAcceptanceText");
        Grid.SetColumn(acceptanceLabel, 1);
        acceptanceLabel.VerticalOptions = LayoutOptions.Center;
        var acceptanceTap = new TapGestureRecognizer();
        acceptanceTap.Tapped += OnPrivacyLabelTapped;
        acceptanceLabel.GestureRecognizers.Add(acceptanceTap);
        acceptance.Children.Add(acceptanceLabel);
        content.Children.Add(acceptance);

        // Continue button with busy indicator
        var continueArea = new Grid
        {
            HeightRequest = 46,
            Margin = new Thickness(15, 10, 15, 0)
        };
        ContinueButton = new Button { HeightRequest = 46 };
        ContinueButton.SetBinding(Button.TextProperty, Translate("UI_CreateUserText"));
        ContinueButton.SetBinding(Button.CommandProperty, new Binding("ContinueCommand"));
        continueArea.Children.Add(ContinueButton);
        ContinueBusyIndicator = new ActivityIndicator
        {
            IsRunning = false,
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        SetThemeResource(ContinueBusyIndicator, ActivityIndicator.ColorProperty, "OnAccentLight", "OnAccentDark");
        continueArea.Children.Add(ContinueBusyIndicator);
        content.Children.Add(continueArea);

        // Cancel link
        var abandonArea = new Grid
        {
            MinimumHeightRequest = 44,
            HorizontalOptions = LayoutOptions.Center
        };
        var abandonTap = new TapGestureRecognizer();
        abandonTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AbandonCommand"));
        abandonArea.GestureRecognizers.Add(abandonTap);
        AbandonLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            FontSize = 13,
            InputTransparent = true
        };
        AbandonLabel.SetBinding(Label.TextProperty, Translate("UI_CancelText"));
        SetThemeResource(AbandonLabel, Label.TextColorProperty, "TextSecondaryLight", "TextSecondaryDark");
        abandonArea.Children.Add(AbandonLabel);
        content.Children.Add(abandonArea);

        MainScrollView.Content = content;
        border.Content = MainScrollView;
        SetValue(AppContentPage.PageContentProperty, border);
    }

    private VerticalStackLayout CreateParagraph(string titleKey, string textKey)
    {
        var title = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 18
        };
        title.SetBinding(Label.TextProperty, Translate(titleKey));
        SetThemeResource(title, Label.TextColorProperty, "AccentStrongLight", "AccentStrongDark");

        var paragraph = new VerticalStackLayout
        {
            Spacing = 2,
            Padding = new Thickness(15, 0)
        };
        paragraph.Children.Add(title);
        paragraph.Children.Add(CreateBodyLabel(textKey));
        return paragraph;
    }

    private Label CreateBodyLabel(string textKey)
    {
        var label = new Label
        {
            FontSize = 16,
            LineBreakMode = LineBreakMode.WordWrap
        };
        label.SetBinding(Label.TextProperty, Translate(textKey));
        SetThemeResource(label, Label.TextColorProperty, "TextPrimaryLight", "TextPrimaryDark");
        return label;
    }

    private static BindingBase Translate(string key)
    {
        return new TranslateExtension { Key = key }.ProvideValue(null!);
    }

    private void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
    {
        // Both resources are looked up once, here; the theme switch then alternates between these
        // fixed values and does not follow later changes to either resource.
        target.SetAppTheme<object>(property, FindResource(lightKey), FindResource(darkKey));
    }

    private object FindResource(string key)
    {
        // The page's own resources are checked first and the application's dictionary second, so a
        // page-level key overrides an app-wide one.
        return Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];
    }
}
