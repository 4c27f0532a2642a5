// Stand-in for Microsoft.Maui.Controls views: Label, Span, Entry/Editor (InputView), Button,
// Image/ImageSource, ActivityIndicator, ProgressBar, CheckBox, Switch, Picker, DatePicker, CollectionView,
// BoxView, GraphicsView, brushes and the text enums. Each keeps its values; nothing is drawn.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public abstract partial class Brush : Element
    {
        public static SolidColorBrush Transparent => new SolidColorBrush(Colors.Transparent);

        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get; set; }
    }

    public partial class Span : Element
    {
        public static readonly BindableProperty TextProperty = Bp.Create<Span, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Create<Span, Color>(nameof(TextColor));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public partial class FormattedString : Element
    {
        public FormattedString() => Spans = new ElementCollection<Span>(this);

        public IList<Span> Spans { get; }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public partial class Label : View
    {
        public static readonly BindableProperty TextProperty = Bp.Create<Label, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Create<Label, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = Bp.Create<Label, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty FontFamilyProperty = Bp.Create<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Create<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty PaddingProperty = Bp.Create<Label, Thickness>(nameof(Padding));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue; NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    /// <summary>Text input: setting Text raises TextChanged, as typing would.</summary>
    public partial class InputView : View
    {
        public static readonly BindableProperty TextProperty = Bp.Create<InputView, string>(nameof(Text),
            changed: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty TextColorProperty = Bp.Create<InputView, Color>(nameof(TextColor));
        public static readonly BindableProperty PlaceholderProperty = Bp.Create<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty IsReadOnlyProperty = Bp.Create<InputView, bool>(nameof(IsReadOnly));

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int CursorPosition { get; set; }
    }

    public partial class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Bp.Create<Entry, bool>(nameof(IsPassword));

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

#pragma warning disable CS0067 // named by the XAML's handlers (the XAML step checks them); nothing raises it here
        public event EventHandler Completed;
#pragma warning restore CS0067
    }

    public partial class Editor : InputView { }

    public partial class Button : View
    {
#pragma warning disable CS0067 // named by the XAML's handlers (the XAML step checks them); nothing raises it here
        public event EventHandler Clicked;
#pragma warning restore CS0067

        public static readonly BindableProperty TextProperty = Bp.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Create<Button, Color>(nameof(TextColor));
        /// <summary>
        /// Unlike MAUI, where the button's IsEnabled follows the command's CanExecute and is
        /// updated on CanExecuteChanged, this stub only stores the command and never asks it
        /// anything.
        /// </summary>
        public static readonly BindableProperty CommandProperty = Bp.Create<Button, ICommand>(nameof(Command));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    public partial class Image : View
    {
        public static readonly BindableProperty SourceProperty = Bp.Create<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Bp.Create<Image, Aspect>(nameof(Aspect));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public abstract partial class ImageSource : Element
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
    }

    public sealed partial class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => $"File: {File}";
    }

    public partial class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
    }

    public partial class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = Bp.Create<FontImageSource, Color>(nameof(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string Glyph { get; set; }
        public string FontFamily { get; set; }
        public double Size { get; set; } = 30;
    }

    public partial class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = Bp.Create<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = Bp.Create<ActivityIndicator, Color>(nameof(Color));

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public partial class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0.0,
            coerceValue: (b, v) => Math.Clamp((double)v, 0, 1));

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    }

    public partial class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public partial class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = Bp.Create<CheckBox, bool>(nameof(IsChecked),
            changed: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = Bp.Create<CheckBox, Color>(nameof(Color));

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public partial class Switch : View { }

    public partial class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<Picker, IList>(nameof(ItemsSource));
        /// <summary>
        /// The event fires on every change of SelectedItem, as nothing else here selects. Unlike
        /// MAUI, this stub has no SelectedIndex that stays in step with SelectedItem, and it does
        /// not look the item up in ItemsSource.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = Bp.Create<Picker, object>(nameof(SelectedItem),
            changed: (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));

        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    }

    public partial class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            OldDate = oldDate; NewDate = newDate;
        }

        public DateTime? OldDate { get; }
        public DateTime? NewDate { get; }
    }

    public partial class DatePicker : View
    {
        /// <summary>
        /// Unlike MAUI, which coerces Date into the range from MinimumDate to MaximumDate, this
        /// stub stores whatever date is set, so a date outside the range reaches DateSelected
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePicker), null,
            defaultValueCreator: _ => DateTime.Today,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime?)o, (DateTime?)n)));
        public static readonly BindableProperty MinimumDateProperty = Bp.Create<DatePicker, DateTime?>(nameof(MinimumDate), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = Bp.Create<DatePicker, DateTime?>(nameof(MaximumDate), new DateTime(2100, 12, 31));

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime? MinimumDate { get => (DateTime?)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime? MaximumDate { get => (DateTime?)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    }

    public abstract partial class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<ItemsView, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ItemTemplateProperty = Bp.Create<ItemsView, DataTemplate>(nameof(ItemTemplate));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    }

    public partial class ItemsLayout : BindableObject { }

    public partial class LinearItemsLayout : ItemsLayout { }

    public partial class GridItemsLayout : ItemsLayout { }

    public partial class CollectionView : ItemsView { }

    public partial class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Bp.Create<BoxView, Color>(nameof(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    /// <summary>A drawing surface: Invalidate counts the redraw requests (there is no canvas to draw on).</summary>
    public partial class GraphicsView : View
    {
        public static readonly BindableProperty DrawableProperty = Bp.Create<GraphicsView, IDrawable>(nameof(Drawable));

        public IDrawable Drawable { get => (IDrawable)GetValue(DrawableProperty); set => SetValue(DrawableProperty, value); }
        public int InvalidateCount { get; private set; }

        public void Invalidate() => InvalidateCount++;
    }
}
