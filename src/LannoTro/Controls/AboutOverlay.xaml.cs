/*
 * Shows a panel of label and value pairs whose fixed texts are localized once at construction.
 * Show stores the items, rebuilds one stacked pair of labels per item and makes the view visible.
 * The copy handler reads the same stored items to put one line per item on the clipboard.
 * Background and close taps both hide the view.
 */
using LannoTro.Models;
using LannoTro.Services;

namespace LannoTro.Controls;

public partial class AboutOverlay : ContentView
{
    /// <summary>
    /// Starts empty, so a copy before any Show puts an empty string on the clipboard.
    /// </summary>
    private IReadOnlyList<AboutInfoItem> _items = Array.Empty<AboutInfoItem>();

    public AboutOverlay()
    {
        this.InitializeComponent();

        TitleLabel.Text = LocalizationResourceManager.Instance["UI_AboutText"];
        CopyButton.Text = LocalizationResourceManager.Instance["UI_AboutCopyText"];
        CopiedLabel.Text = LocalizationResourceManager.Instance["UI_AboutCopiedText"];
    }

    public void Show(IReadOnlyList<AboutInfoItem> items)
    {
        // Kept so the copy handler formats exactly the items currently on screen.
        _items = items;
        // Reset so a copied notice from an earlier showing does not linger.
        CopiedLabel.IsVisible = false;

        // Cleared first, so repeated calls replace the rows instead of appending to them.
        ItemsLayout.Children.Clear();
        foreach (var item in items)
        {
            var stack = new VerticalStackLayout { Spacing = 2 };
            stack.Add(new Label
            {
                Text = LocalizationResourceManager.Instance[item.LabelKey],
                FontSize = 12,
                TextColor = Color.FromArgb("#8E8E96")
            });
            stack.Add(new Label
            {
                Text = item.Value,
                FontSize = 15,
                TextColor = Colors.White
            });
            ItemsLayout.Children.Add(stack);
        }
        this.IsVisible = true;
    }

    public void Hide()
    {
        this.IsVisible = false;
    }

    private async void OnCopyClicked(object sender, EventArgs e)
    {
        // Labels are looked up again at copy time; for example, a label that resolves to "Version"
        // with value "1.2" gives the line "Version: 1.2".
        var text = string.Join(Environment.NewLine,
            _items.Select(i => $"{LocalizationResourceManager.Instance[i.LabelKey]}: {i.Value}"));
        await Clipboard.Default.SetTextAsync(text);
        CopiedLabel.IsVisible = true;
    }

    private void OnBackgroundTapped(object? sender, TappedEventArgs e) => Hide();

    private void OnCloseTapped(object? sender, TappedEventArgs e) => Hide();

    private void OnContentTapped(object? sender, TappedEventArgs e)
    {
    }
}
