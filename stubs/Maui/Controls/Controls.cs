// Stand-in for Microsoft.Maui.Controls views: Label, Span, Entry/Editor (InputView), Button, ImageButton,
// Image/ImageSource, ActivityIndicator, ProgressBar, CheckBox, Switch, Picker, DatePicker, CollectionView,
// BoxView, GraphicsView, brushes and the text enums. Each keeps its values; nothing is drawn.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ClearButtonVisibility { Never, WhileEditing }

    public partial class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Telephone { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();
        public static Keyboard Text { get; } = new Keyboard();
        public static Keyboard Url { get; } = new Keyboard();
        public static Keyboard Chat { get; } = new Keyboard();
        public static Keyboard Plain { get; } = new Keyboard();
    }

    public abstract partial class Brush : Element
    {
        public static SolidColorBrush Transparent => new SolidColorBrush(Colors.Transparent);
        public static SolidColorBrush Black => new SolidColorBrush(Colors.Black);
        public static SolidColorBrush White => new SolidColorBrush(Colors.White);

        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get; set; }
    }

    public partial class Span : Element
    {
        public static readonly BindableProperty TextProperty = Bp.Create<Span, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Create<Span, Color>(nameof(TextColor));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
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
        public static readonly BindableProperty FormattedTextProperty = Bp.Create<Label, FormattedString>(nameof(FormattedText));
        public static readonly BindableProperty PaddingProperty = Bp.Create<Label, Thickness>(nameof(Padding));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
        public int MaxLines { get; set; } = -1;
        public double CharacterSpacing { get; set; }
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
        public static readonly BindableProperty PlaceholderColorProperty = Bp.Create<InputView, Color>(nameof(PlaceholderColor));
        public static readonly BindableProperty IsReadOnlyProperty = Bp.Create<InputView, bool>(nameof(IsReadOnly));
        public static readonly BindableProperty MaxLengthProperty = Bp.Create<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty FontSizeProperty = Bp.Create<InputView, double>(nameof(FontSize), 14.0);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public int CursorPosition { get; set; }
        public int SelectionLength { get; set; }
        public bool IsSpellCheckEnabled { get; set; }
        public bool IsTextPredictionEnabled { get; set; } = true;
    }

    public partial class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Bp.Create<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty ReturnCommandProperty = Bp.Create<Entry, ICommand>(nameof(ReturnCommand));

        public event EventHandler Completed;

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }

        /// <summary>What pressing Enter does: raises Completed and runs ReturnCommand.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand?.CanExecute(null) == true)
                ReturnCommand.Execute(null);
        }
    }

    public enum EditorAutoSizeOption { Disabled, TextChanges }

    public partial class Editor : InputView
    {
        public event EventHandler Completed;

        public EditorAutoSizeOption AutoSize { get; set; }

        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public partial class Button : View
    {
        public static readonly BindableProperty TextProperty = Bp.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Create<Button, Color>(nameof(TextColor));
        public static readonly BindableProperty CommandProperty = Bp.Create<Button, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Create<Button, object>(nameof(CommandParameter));

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; } = -1;
        public Thickness Padding { get; set; }
        public ImageSource ImageSource { get; set; }

        /// <summary>What a click does: raises Clicked and runs Command.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public partial class Image : View
    {
        public static readonly BindableProperty SourceProperty = Bp.Create<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Bp.Create<Image, Aspect>(nameof(Aspect));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsAnimationPlaying { get; set; }
    }

    public partial class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = Bp.Create<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty CommandProperty = Bp.Create<ImageButton, ICommand>(nameof(Command));

        public event EventHandler Clicked;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public Thickness Padding { get; set; }
        public Aspect Aspect { get; set; }

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public abstract partial class ImageSource : Element
    {
        public virtual bool IsEmpty => false;

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed partial class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public override string ToString() => $"File: {File}";
    }

    public partial class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override bool IsEmpty => Stream == null;
    }

    public sealed partial class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override bool IsEmpty => Uri == null;
    }

    public partial class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = Bp.Create<FontImageSource, Color>(nameof(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string Glyph { get; set; }
        public string FontFamily { get; set; }
        public double Size { get; set; } = 30;
        public override bool IsEmpty => string.IsNullOrEmpty(Glyph);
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
        public static readonly BindableProperty ProgressColorProperty = Bp.Create<ProgressBar, Color>(nameof(ProgressColor));

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

        public async Task<bool> ProgressTo(double value, uint length, Easing easing)
        {
            await Task.Delay((int)length);
            Progress = value;
            return true;
        }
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

    public partial class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public partial class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = Bp.Create<Switch, bool>(nameof(IsToggled),
            changed: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get; set; }
        public Color ThumbColor { get; set; }
    }

    public partial class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<Picker, IList>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedItemProperty = Bp.Create<Picker, object>(nameof(SelectedItem),
            changed: (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty TitleProperty = Bp.Create<Picker, string>(nameof(Title));

        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public BindingBase ItemDisplayBinding { get; set; }
        public Color TextColor { get; set; }
        public Color TitleColor { get; set; }
        public double FontSize { get; set; } = 14;

        public int SelectedIndex
        {
            get => ItemsSource?.IndexOf(SelectedItem) ?? -1;
            set => SelectedItem = ItemsSource != null && value >= 0 && value < ItemsSource.Count ? ItemsSource[value] : null;
        }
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
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePicker), null,
            defaultValueCreator: _ => DateTime.Today,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime?)o, (DateTime?)n)));
        public static readonly BindableProperty MinimumDateProperty = Bp.Create<DatePicker, DateTime?>(nameof(MinimumDate), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = Bp.Create<DatePicker, DateTime?>(nameof(MaximumDate), new DateTime(2100, 12, 31));

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime? MinimumDate { get => (DateTime?)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime? MaximumDate { get => (DateTime?)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public string Format { get; set; } = "d";
        public Color TextColor { get; set; }
    }

    public abstract partial class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<ItemsView, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ItemTemplateProperty = Bp.Create<ItemsView, DataTemplate>(nameof(ItemTemplate));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get; set; }
    }

    public partial class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection; CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public partial class ItemsLayout : BindableObject
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;
        public ItemsLayoutOrientation Orientation { get; }
    }

    public partial class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public double ItemSpacing { get; set; }
    }

    public partial class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public int Span { get; set; } = 1;
        public double HorizontalItemSpacing { get; set; }
        public double VerticalItemSpacing { get; set; }
    }

    public partial class CollectionView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = Bp.Create<CollectionView, object>(nameof(SelectedItem),
            changed: (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b,
                new SelectionChangedEventArgs(o == null ? Array.Empty<object>() : new[] { o }, n == null ? Array.Empty<object>() : new[] { n })));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get; set; }
        public ItemsLayout ItemsLayout { get; set; } = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public ICommand SelectionChangedCommand { get; set; }
    }

    public partial class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Bp.Create<BoxView, Color>(nameof(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get; set; }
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
