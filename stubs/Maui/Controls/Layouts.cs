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

        protected Layout() => Children = new ElementCollection<IView>(this);

        public IList<IView> Children { get; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public void Add(IView child) => Children.Add(child);

        public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = Bp.Create<StackBase, double>(nameof(Spacing));

        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public partial class VerticalStackLayout : StackBase { }

    public partial class HorizontalStackLayout : StackBase { }

    public partial class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = Bp.Create<ColumnDefinition, GridLength>(nameof(Width), GridLength.Star);
        public ColumnDefinition(GridLength width) => Width = width;

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public partial class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = Bp.Create<RowDefinition, GridLength>(nameof(Height), GridLength.Star);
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
    }

    public partial class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpacingProperty = Bp.Create<Grid, double>(nameof(ColumnSpacing));

        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public void SetRow(IView view, int row) => SetRow((BindableObject)view, row);
        public void SetColumn(IView view, int column) => SetColumn((BindableObject)view, column);
    }

    public static partial class GridExtensions
    {
        /// <summary>
        /// Unlike MAUI, which throws ArgumentOutOfRangeException for a negative column or row, this
        /// stub adds the view and stores whatever indices it is given.
        /// </summary>
        public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
        {
            grid.Children.Add(view);
            grid.SetColumn(view, column);
            grid.SetRow(view, row);
        }
    }

    public partial class FlexLayout : Layout
    {
        public static readonly BindableProperty DirectionProperty = Bp.Create<FlexLayout, FlexDirection>(nameof(Direction));
        public static readonly BindableProperty WrapProperty = Bp.Create<FlexLayout, FlexWrap>(nameof(Wrap));

        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
    }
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
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }

        /// <summary>Nothing is laid out: the content's size is what it requests.</summary>
        public Size ContentSize => Content?.Measure(double.PositiveInfinity, double.PositiveInfinity) ?? Size.Zero;

        void ContentChanged(Element oldContent, Element newContent)
        {
            RemoveLogicalChild(oldContent);
            AddLogicalChild(newContent);
        }

        /// <summary>
        /// The animated flag is ignored: the offsets are stored as given and Scrolled is raised
        /// before the completed task is returned.
        /// </summary>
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

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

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
