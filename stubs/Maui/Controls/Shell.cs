// Stand-in for Microsoft.Maui.Controls: Shell navigation. Shell items and contents, Routing.RegisterRoute,
// GoToAsync with `//Route`, `///Route`, `Route`, `..` and query parameters (applied to the page, then to its
// BindingContext: IQueryAttributable and [QueryProperty]), CurrentPage/CurrentState and the attached shell
// properties. Pages come from the ShellContent (Content or ContentTemplate) or
// from the registered route, through the app's services where the page is registered.
// Each navigation writes one line to standard output: `[nav] <location> -> <page type>`.
using System.ComponentModel;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Controls
{
    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    public partial class BaseShellItem : NavigableElement
    {
        public static readonly BindableProperty TitleProperty = Bp.Create<BaseShellItem, string>(nameof(Title));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Route { get; set; }
    }

    public partial class ShellContent : BaseShellItem
    {
        public static readonly BindableProperty ContentProperty = Bp.Create<ShellContent, object>(nameof(Content));
        public static readonly BindableProperty ContentTemplateProperty = Bp.Create<ShellContent, DataTemplate>(nameof(ContentTemplate));

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        /// <summary>The page made once from Content or ContentTemplate, then kept.</summary>
        internal Page Page { get; private set; }

        internal Page GetOrCreatePage()
        {
            Page ??= Content as Page ?? ContentTemplate?.CreateContent() as Page
                ?? throw new InvalidOperationException($"ShellContent '{Route}' has neither a page Content nor a ContentTemplate that makes a page.");
            return Page;
        }
    }

    public partial class ShellGroupItem : BaseShellItem { }

    public partial class ShellSection : ShellGroupItem
    {
        public ShellSection() => Items = new ElementCollection<ShellContent>(this);

        public IList<ShellContent> Items { get; }
    }

    public partial class ShellItem : ShellGroupItem
    {
        public ShellItem() => Items = new ElementCollection<ShellSection>(this);

        public IList<ShellSection> Items { get; }
    }

    public partial class FlyoutItem : ShellItem { }

    public partial class BackButtonBehavior : BindableObject
    {
        /// <summary>
        /// Only IsVisible is kept here. MAUI's BackButtonBehavior also has Command,
        /// CommandParameter, IsEnabled, IconOverride and TextOverride, none of which this stub has.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId)
        {
            Name = name; QueryId = queryId;
        }

        public string Name { get; }
        public string QueryId { get; }
    }

    public partial interface IQueryAttributable
    {
        void ApplyQueryAttributes(IDictionary<string, object> query);
    }

    public partial class ShellNavigationState
    {
        public ShellNavigationState(string location) => Location = new Uri(location ?? "", UriKind.Relative);

        public Uri Location { get; }

        public static implicit operator ShellNavigationState(string location) => new ShellNavigationState(location);
        public override string ToString() => Location.OriginalString;
    }

    /// <summary>Global routes: a name for a page type that can be pushed onto the shell's stack.</summary>
    public static partial class Routing
    {
        static readonly Dictionary<string, Type> Routes = new();

        public static void RegisterRoute(string route, Type type)
        {
            if (string.IsNullOrWhiteSpace(route))
                throw new ArgumentNullException(nameof(route));
            // Registering a route again just takes the new type here. MAUI throws
            // ArgumentException for a route that is already registered with a different page type.
            lock (Routes) Routes[route] = type ?? throw new ArgumentNullException(nameof(type));
        }

        internal static Type GetRouteType(string route)
        {
            lock (Routes) return Routes.TryGetValue(route, out var t) ? t : null;
        }

        /// <summary>Makes a page or view of the type: from the app's services where registered, else through its constructor.</summary>
        internal static object Create(Type type)
        {
            var services = IPlatformApplication.Current?.Services;
            return services != null ? ActivatorUtilities.GetServiceOrCreateInstance(services, type) : Activator.CreateInstance(type);
        }
    }

    public partial class Shell : Page
    {
        readonly object _navLock = new object();
        readonly List<(string Route, Page Page)> _stack = new();
        ShellContent _current;

        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty FlyoutItemIsVisibleProperty = BindableProperty.CreateAttached("FlyoutItemIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty BackButtonBehaviorProperty = BindableProperty.CreateAttached("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell), null);
        public static readonly BindableProperty FlyoutBehaviorProperty = Bp.Create<Shell, FlyoutBehavior>(nameof(FlyoutBehavior), FlyoutBehavior.Flyout);

        public Shell() => Items = new ElementCollection<ShellItem>(this);

        public static Shell Current => Application.Current?.Windows.FirstOrDefault()?.Page as Shell;

        public IList<ShellItem> Items { get; }
        public FlyoutBehavior FlyoutBehavior { get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty); set => SetValue(FlyoutBehaviorProperty, value); }

        public Page CurrentPage
        {
            get { lock (_navLock) return _stack.Count > 0 ? _stack[^1].Page : _current?.Page; }
        }

        public ShellNavigationState CurrentState
        {
            get
            {
                lock (_navLock)
                    return _current == null ? new ShellNavigationState("") :
                        new ShellNavigationState("//" + string.Join("/", new[] { RouteOf(_current) }.Concat(_stack.Select(s => s.Route))));
            }
        }

        internal IReadOnlyList<Page> NavigationStack
        {
            get { lock (_navLock) return new Page[] { _current?.Page }.Where(p => p != null).Concat(_stack.Select(s => s.Page)).ToList(); }
        }
        /// <summary>
        /// Only setters exist for these attached properties here; MAUI's Shell also has the
        /// matching Get methods.
        /// </summary>
        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
        public static void SetFlyoutItemIsVisible(BindableObject obj, bool isVisible) => obj.SetValue(FlyoutItemIsVisibleProperty, isVisible);
        public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior behavior) => obj.SetValue(BackButtonBehaviorProperty, behavior);

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true, null);
        public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters) => GoToAsync(state, true, parameters);

        /// <summary>
        /// The animate flag is ignored, and navigation finishes before the completed task is
        /// returned. MAUI animates the transition when asked, and the task it returns may finish
        /// later.
        /// </summary>
        public Task GoToAsync(ShellNavigationState state, bool animate, IDictionary<string, object> parameters)
        {
            ArgumentNullException.ThrowIfNull(state);
            Navigate(state.Location.OriginalString, parameters);
            return Task.CompletedTask;
        }

        /// <summary>
        /// No Navigating or Navigated events are raised here, and nothing can cancel the move. In
        /// MAUI's Shell, OnNavigating or a Navigating handler can cancel navigation.
        /// </summary>
        void Navigate(string location, IDictionary<string, object> parameters)
        {
            var query = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            var path = location;
            var q = location.IndexOf('?');
            if (q >= 0)
            {
                path = location[..q];
                foreach (var pair in location[(q + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    query.TryAdd(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
                }
            }

            lock (_navLock)
            {
                var shown = CurrentPage;
                var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                Page target = null;
                if (path.StartsWith('/'))
                {
                    if (segments.Length == 0)
                        throw new ArgumentException($"Unable to figure out route for: {location}", nameof(location));
                    var root = FindContent(segments[0]) ?? throw new ArgumentException($"unable to figure out route for: {location}", nameof(location));
                    PopAll(shown);
                    _current = root;
                    target = root.GetOrCreatePage();
                    target.Parent = this;
                    foreach (var segment in segments.Skip(1))
                        target = PushRoute(segment, location);
                }
                else
                {
                    foreach (var segment in segments)
                    {
                        if (segment == "..")
                        {
                            if (_stack.Count == 0)
                                throw new InvalidOperationException($"Cannot go back from {CurrentState}: nothing was pushed.");
                            var popped = _stack[^1].Page;
                            _stack.RemoveAt(_stack.Count - 1);
                            if (popped != shown)
                                popped.HideFromWindow();
                            target = CurrentPage;
                        }
                        else if (Routing.GetRouteType(segment) != null)
                        {
                            target = PushRoute(segment, location);
                        }
                        else if (FindContent(segment) is ShellContent content)
                        {
                            PopAll(shown);
                            _current = content;
                            target = content.GetOrCreatePage();
                            target.Parent = this;
                        }
                        else
                        {
                            throw new ArgumentException($"unable to figure out route for: {location}", nameof(location));
                        }
                    }
                }

                if (target != null && query.Count > 0)
                    ApplyQueryAttributes(target, query);
                Finish(shown, location);
            }
        }

        Page PushRoute(string route, string location)
        {
            var type = Routing.GetRouteType(route) ?? throw new ArgumentException($"unable to figure out route for: {location}", nameof(location));
            var page = Routing.Create(type) as Page ?? throw new InvalidOperationException($"Route '{route}' does not make a page.");
            page.Parent = this;
            _stack.Add((route, page));
            return page;
        }

        void PopAll(Page shown)
        {
            foreach (var (_, page) in _stack)
                if (page != shown)
                    page.HideFromWindow();
            _stack.Clear();
        }

        /// <summary>The page shown before disappears, the page on top now appears; one line tells where the shell went.</summary>
        void Finish(Page shown, string location)
        {
            var now = CurrentPage;
            Console.WriteLine($"[nav] {location} -> {now?.GetType().Name}");
            if (now == shown || !IsAppearing)
                return;
            if (shown != null && !NavigationStack.Contains(shown))
                shown.HideFromWindow();
            else
                shown?.SendDisappearing();
            now?.ShowIn(Window);
        }

        Window Window => Parent as Window;

        internal override void ShowIn(Window window)
        {
            base.ShowIn(window);
            lock (_navLock)
            {
                if (_current == null)
                {
                    var first = AllContents().FirstOrDefault();
                    if (first == null)
                        return;
                    _current = first;
                    first.GetOrCreatePage().Parent = this;
                    Console.WriteLine($"[nav] //{RouteOf(first)} -> {first.Page.GetType().Name}");
                }
                CurrentPage?.ShowIn(window);
            }
        }

        internal override void HideFromWindow()
        {
            CurrentPage?.HideFromWindow();
            base.HideFromWindow();
        }

        static string RouteOf(BaseShellItem item) => string.IsNullOrEmpty(item.Route) ? item.GetType().Name : item.Route;

        /// <summary>
        /// The shell's contents: those in Items and those the XAML names (fields of the shell class),
        /// since the XAML step makes the named elements without building the tree.
        /// </summary>
        IEnumerable<ShellContent> AllContents()
        {
            var found = new List<ShellContent>();
            void Walk(Element e)
            {
                switch (e)
                {
                    case ShellContent c: found.Add(c); break;
                    case ShellSection s: foreach (var c in s.Items) Walk(c); break;
                    case ShellItem i: foreach (var s in i.Items) Walk(s); break;
                }
            }
            foreach (var item in Items)
                Walk(item);
            for (var t = GetType(); t != null && t != typeof(Shell); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(BaseShellItem).IsAssignableFrom(f.FieldType) && f.GetValue(this) is Element e)
                        Walk(e);
            return found.Distinct();
        }

        ShellContent FindContent(string route)
        {
            var contents = AllContents().ToList();
            return contents.FirstOrDefault(c => c.Route == route)
                ?? contents.FirstOrDefault(c => (c.Parent as BaseShellItem)?.Route == route || (c.Parent?.Parent as BaseShellItem)?.Route == route);
        }

        /// <summary>Gives the query to the page, then to its BindingContext, as MAUI does.</summary>
        internal static void ApplyQueryAttributes(Page page, IDictionary<string, object> query)
        {
            Apply(page, query);
            if (page.BindingContext != null && page.BindingContext != page)
                Apply(page.BindingContext, query);
        }

        static void Apply(object target, IDictionary<string, object> query)
        {
            if (target is IQueryAttributable attributable)
                attributable.ApplyQueryAttributes(new Dictionary<string, object>(query));
            foreach (var attr in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
            {
                if (!query.TryGetValue(attr.QueryId, out var value))
                    continue;
                var prop = target.GetType().GetProperty(attr.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (prop == null || !prop.CanWrite)
                    continue;
                prop.SetValue(target, ConvertQueryValue(value, prop.PropertyType));
            }
        }

        static object ConvertQueryValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s)
            {
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromInvariantString(s);
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
