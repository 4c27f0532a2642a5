// Stand-in for Microsoft.Maui.Controls: VisualElement and View (visibility, sizes, colours, focus,
// loaded/size events, gesture recognisers, resources). Nothing is laid out or drawn:
// Width/Height stay -1 until a page is shown in a window, which gives the page the window's size.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    internal static class Bp
    {
        public static BindableProperty Create<TOwner, T>(string name, T defaultValue = default,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, propertyChanged: changed);
    }

    public partial class VisualElement : NavigableElement, IView
    {
        static VisualElement _focused;
        ResourceDictionary _resources;

        public static readonly BindableProperty IsVisibleProperty = Bp.Create<VisualElement, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = Bp.Create<VisualElement, bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty InputTransparentProperty = Bp.Create<VisualElement, bool>(nameof(InputTransparent));
        public static readonly BindableProperty OpacityProperty = Bp.Create<VisualElement, double>(nameof(Opacity), 1.0);
        public static readonly BindableProperty BackgroundColorProperty = Bp.Create<VisualElement, Color>(nameof(BackgroundColor));
        public static readonly BindableProperty BackgroundProperty = Bp.Create<VisualElement, Brush>(nameof(Background));
        public static readonly BindableProperty WidthRequestProperty = Bp.Create<VisualElement, double>(nameof(WidthRequest), -1.0);
        public static readonly BindableProperty HeightRequestProperty = Bp.Create<VisualElement, double>(nameof(HeightRequest), -1.0);
        public static readonly BindableProperty MinimumWidthRequestProperty = Bp.Create<VisualElement, double>(nameof(MinimumWidthRequest), -1.0);
        public static readonly BindableProperty MinimumHeightRequestProperty = Bp.Create<VisualElement, double>(nameof(MinimumHeightRequest), -1.0);
        public static readonly BindableProperty MaximumWidthRequestProperty = Bp.Create<VisualElement, double>(nameof(MaximumWidthRequest), double.PositiveInfinity);
        public static readonly BindableProperty ScaleProperty = Bp.Create<VisualElement, double>(nameof(Scale), 1.0);
        public static readonly BindableProperty RotationProperty = Bp.Create<VisualElement, double>(nameof(Rotation));
        public static readonly BindableProperty TranslationXProperty = Bp.Create<VisualElement, double>(nameof(TranslationX));
        public static readonly BindableProperty TranslationYProperty = Bp.Create<VisualElement, double>(nameof(TranslationY));
        public static readonly BindableProperty ClipProperty = Bp.Create<VisualElement, Shapes.Geometry>(nameof(Clip));
        /// <summary>
        /// This property is writable here, so any caller's SetValue can change IsFocused. In MAUI
        /// it is read-only, and only a focus change sets it.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty = Bp.Create<VisualElement, bool>(nameof(IsFocused));

        public event EventHandler SizeChanged;
        public event EventHandler Loaded;
        public event EventHandler Unloaded;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        /// <summary>
        /// The clamp sits only in this setter, so SetValue(OpacityProperty, 2) called directly
        /// stores 2 in this stub. MAUI clamps in the property's coercion, so both routes give 1
        /// there.
        /// </summary>
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, Math.Clamp(value, 0, 1)); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public Shapes.Geometry Clip { get => (Shapes.Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public bool IsLoaded { get; private set; }

        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public double X { get; private set; }
        public double Y { get; private set; }

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }

        public bool Focus()
        {
            if (!IsEnabled || !IsVisible)
                return false;
            var previous = Interlocked.Exchange(ref _focused, this);
            if (previous == this)
                return true;
            previous?.Unfocus();
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            Interlocked.CompareExchange(ref _focused, null, this);
            if (!IsFocused)
                return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Nothing is measured: the requested size (or zero) is the answer.</summary>
        public Size Measure(double widthConstraint, double heightConstraint)
            => new Size(WidthRequest >= 0 ? WidthRequest : 0, HeightRequest >= 0 ? HeightRequest : 0);

        /// <summary>Gives the element its size (the window's, for a page) and raises SizeChanged.</summary>
        internal void Arrange(double width, double height)
        {
            // Only the size is given here: X and Y are never set and stay 0. MAUI's arrange gives
            // an element its position as well as its size.
            if (Width == width && Height == height)
                return;
            Width = width;
            Height = height;
            OnSizeAllocated(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        /// <summary>Marks this element and its children loaded (shown in a window) or unloaded.</summary>
        internal void SetLoaded(bool loaded)
        {
            if (IsLoaded == loaded)
                return;
            IsLoaded = loaded;
            foreach (var child in LogicalChildrenInternal.OfType<VisualElement>())
                child.SetLoaded(loaded);
            (loaded ? Loaded : Unloaded)?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class View : VisualElement
    {
        ObservableCollection<IGestureRecognizer> _gestureRecognizers;

        public static readonly BindableProperty HorizontalOptionsProperty = Bp.Create<View, LayoutOptions>(nameof(HorizontalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = Bp.Create<View, LayoutOptions>(nameof(VerticalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = Bp.Create<View, Thickness>(nameof(Margin));

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ??= new ObservableCollection<IGestureRecognizer>();
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public partial struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment; Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);

        public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    public partial class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement; IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }
}
