// Stand-in for Microsoft.Maui.Controls layouts and containers: Layout (Children, collection initialisers),
// stacks, Grid (definitions and attached Row/Column/Span), FlexLayout, ScrollView, ContentView, Border.
// Children join the element tree (Parent, BindingContext inheritance); nothing is measured.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls
{
    /// <summary>A list whose items become logical children of the owner.</summary>
    public partial class ElementCollection<T> : Collection<T>
    {
        readonly Element _owner;

        public ElementCollection(Element owner) => _owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.AddLogicalChild(item as Element);
        }

        protected override void SetItem(int index, T item)
        {
            _owner.RemoveLogicalChild(this[index] as Element);
            base.SetItem(index, item);
            _owner.AddLogicalChild(item as Element);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.RemoveLogicalChild(item as Element);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                _owner.RemoveLogicalChild(item as Element);
        }
    }

    public abstract partial class Layout : View, IEnumerable<IView>
    {
        public static readonly BindableProperty PaddingProperty = Bp.Create<Layout, Thickness>(nameof(Padding));
        public static readonly BindableProperty IsClippedToBoundsProperty = Bp.Create<Layout, bool>(nameof(IsClippedToBounds));

        protected Layout() => Children = new ElementCollection<IView>(this);

        public IList<IView> Children { get; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public int Count => Children.Count;
        public IView this[int index] { get => Children[index]; set => Children[index] = value; }

        public void Add(IView child) => Children.Add(child);
        public bool Remove(IView child) => Children.Remove(child);
        public void Insert(int index, IView child) => Children.Insert(index, child);
        public void Clear() => Children.Clear();
        public bool Contains(IView child) => Children.Contains(child);
        public int IndexOf(IView child) => Children.IndexOf(child);

        public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = Bp.Create<StackBase, double>(nameof(Spacing));

        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public enum StackOrientation { Vertical, Horizontal }

    public partial class StackLayout : StackBase
    {
        public StackOrientation Orientation { get; set; }
    }

    public partial class VerticalStackLayout : StackBase { }

    public partial class HorizontalStackLayout : StackBase { }

    public partial class AbsoluteLayout : Layout { }

    public partial class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = Bp.Create<ColumnDefinition, GridLength>(nameof(Width), GridLength.Star);

        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public partial class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = Bp.Create<RowDefinition, GridLength>(nameof(Height), GridLength.Star);

        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public partial class DefinitionCollection<T> : Collection<T>
    {
        protected DefinitionCollection(params T[] definitions)
        {
            foreach (var d in definitions)
                Add(d);
        }
    }

    public sealed partial class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
    }

    public sealed partial class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection() { }
        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
    }

    public partial class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = Bp.Create<Grid, double>(nameof(RowSpacing));
        public static readonly BindableProperty ColumnSpacingProperty = Bp.Create<Grid, double>(nameof(ColumnSpacing));

        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public void SetRow(IView view, int row) => SetRow((BindableObject)view, row);
        public void SetColumn(IView view, int column) => SetColumn((BindableObject)view, column);
        public void SetRowSpan(IView view, int span) => SetRowSpan((BindableObject)view, span);
        public void SetColumnSpan(IView view, int span) => SetColumnSpan((BindableObject)view, span);
    }

    public static partial class GridExtensions
    {
        public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
        {
            grid.Children.Add(view);
            grid.SetColumn(view, column);
            grid.SetRow(view, row);
        }

        public static void AddWithSpan(this Grid grid, IView view, int row = 0, int column = 0, int rowSpan = 1, int columnSpan = 1)
        {
            grid.Add(view, column, row);
            grid.SetRowSpan(view, rowSpan);
            grid.SetColumnSpan(view, columnSpan);
        }
    }

    public partial class FlexLayout : Layout
    {
        public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout), 0f);
        public static readonly BindableProperty DirectionProperty = Bp.Create<FlexLayout, FlexDirection>(nameof(Direction));
        public static readonly BindableProperty WrapProperty = Bp.Create<FlexLayout, FlexWrap>(nameof(Wrap));

        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }

        public static float GetGrow(BindableObject bindable) => (float)bindable.GetValue(GrowProperty);
        public static void SetGrow(BindableObject bindable, float value) => bindable.SetValue(GrowProperty, value);
    }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public partial class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x; ScrollY = y;
        }

        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    public partial class ScrollView : View
    {
        public static readonly BindableProperty PaddingProperty = Bp.Create<ScrollView, Thickness>(nameof(Padding));
        public static readonly BindableProperty ContentProperty = Bp.Create<ScrollView, View>(nameof(Content),
            changed: (b, o, n) => ((ScrollView)b).ContentChanged((Element)o, (Element)n));

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ScrollOrientation Orientation { get; set; }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }

        /// <summary>Nothing is laid out: the content's size is what it requests.</summary>
        public Size ContentSize => Content?.Measure(double.PositiveInfinity, double.PositiveInfinity) ?? Size.Zero;

        void ContentChanged(Element oldContent, Element newContent)
        {
            RemoveLogicalChild(oldContent);
            AddLogicalChild(newContent);
        }

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            ScrollX = x;
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
            return Task.CompletedTask;
        }

        /// <summary>Nothing is laid out: scrolling to an element scrolls to the element's own position.</summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
            => element is VisualElement v ? ScrollToAsync(v.X, v.Y, animated) : Task.CompletedTask;
    }

    public partial class ContentView : View
    {
        public static readonly BindableProperty ContentProperty = Bp.Create<ContentView, View>(nameof(Content),
            changed: (b, o, n) => ((ContentView)b).ContentChanged((Element)o, (Element)n));
        public static readonly BindableProperty PaddingProperty = Bp.Create<ContentView, Thickness>(nameof(Padding));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        void ContentChanged(Element oldContent, Element newContent)
        {
            RemoveLogicalChild(oldContent);
            AddLogicalChild(newContent);
        }
    }

    public partial class Border : View
    {
        public static readonly BindableProperty ContentProperty = Bp.Create<Border, View>(nameof(Content),
            changed: (b, o, n) => ((Border)b).ContentChanged((Element)o, (Element)n));
        public static readonly BindableProperty PaddingProperty = Bp.Create<Border, Thickness>(nameof(Padding));
        public static readonly BindableProperty StrokeProperty = Bp.Create<Border, Brush>(nameof(Stroke));
        public static readonly BindableProperty StrokeThicknessProperty = Bp.Create<Border, double>(nameof(StrokeThickness), 1.0);
        public static readonly BindableProperty StrokeShapeProperty = Bp.Create<Border, IShape>(nameof(StrokeShape));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public IShape StrokeShape { get => (IShape)GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }

        void ContentChanged(Element oldContent, Element newContent)
        {
            RemoveLogicalChild(oldContent);
            AddLogicalChild(newContent);
        }
    }
}

namespace Microsoft.Maui
{
    /// <summary>A shape a border can take.</summary>
    public partial interface IShape { }
}
