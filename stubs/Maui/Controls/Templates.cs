// Stand-in for Microsoft.Maui.Controls: DataTemplate / DataTemplateSelector, BindableLayout (makes a layout's
// children from its items and template), ResourceDictionary (with merged dictionaries), Behavior, Command,
// gesture recognisers and their event args, attached accessibility properties, triggers and menu flyouts
// (kept as plain objects), and MessagingCenter.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public partial class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        /// <summary>Content of the type, made through the app's services where the type is registered.</summary>
        public DataTemplate(Type type) => LoadTemplate = () => Routing.Create(type);

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke();
    }

    public abstract partial class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            return template is DataTemplateSelector ? throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector") : template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    /// <summary>Fills a layout with one child per item, made from the item template, with the item as its BindingContext.</summary>
    public static partial class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout), null,
            propertyChanged: (b, o, n) => OnItemsSourceChanged((Layout)b, (IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout), null,
            propertyChanged: (b, o, n) => Rebuild((Layout)b));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout), null,
            propertyChanged: (b, o, n) => Rebuild((Layout)b));
        static readonly BindableProperty CollectionHandlerProperty = BindableProperty.CreateAttached("CollectionHandler", typeof(NotifyCollectionChangedEventHandler), typeof(Layout), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);

        static void OnItemsSourceChanged(Layout layout, IEnumerable oldSource, IEnumerable newSource)
        {
            var handler = (NotifyCollectionChangedEventHandler)layout.GetValue(CollectionHandlerProperty);
            if (oldSource is INotifyCollectionChanged oldNotify && handler != null)
                oldNotify.CollectionChanged -= handler;
            if (newSource is INotifyCollectionChanged newNotify)
            {
                handler ??= (s, e) => Rebuild(layout);
                layout.SetValue(CollectionHandlerProperty, handler);
                newNotify.CollectionChanged += handler;
            }
            Rebuild(layout);
        }

        static void Rebuild(Layout layout)
        {
            var items = GetItemsSource(layout);
            if (items == null)
            {
                layout.Children.Clear();
                return;
            }
            var template = GetItemTemplate(layout);
            var selector = GetItemTemplateSelector(layout);
            layout.Children.Clear();
            foreach (var item in items.Cast<object>().ToList())
            {
                var t = selector?.SelectTemplate(item, layout) ?? (template is DataTemplateSelector s ? s.SelectTemplate(item, layout) : template);
                var view = t?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }

    /// <summary>Keyed resources; a key not found here is looked up in the merged dictionaries (last merged first).</summary>
    public partial class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new();
        readonly List<ResourceDictionary> _merged = new();

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;
        public Uri Source { get; set; }

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _inner[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            for (int i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value))
                    return true;
            return false;
        }

        public void Add(string key, object value) => _inner.Add(key, value);
        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public bool Remove(string key) => _inner.Remove(key);
        public void Clear() => _inner.Clear();
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Behavior : BindableObject
    {
        protected Behavior() : this(typeof(BindableObject)) { }
        internal Behavior(Type associatedType) => AssociatedType = associatedType;

        protected Type AssociatedType { get; }

        internal void AttachTo(BindableObject bindable)
        {
            if (!AssociatedType.IsInstanceOfType(bindable))
                throw new InvalidOperationException($"{GetType().Name} cannot be attached to {bindable.GetType().Name}");
            OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract partial class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public partial class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) : this(execute, null) { }
        public Command(Action execute) : this(_ => execute(), null) { }
        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }
        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed partial class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o)) { }
    }

    public partial interface IGestureRecognizer { }

    public partial class GestureRecognizer : Element, IGestureRecognizer { }

    public partial class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;

        public object Parameter { get; }
        public bool Handled { get; set; }
    }

    /// <summary>A tap: SendTapped raises Tapped and runs Command (what the user's tap would do).</summary>
    public sealed partial class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = Bp.Create<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Create<TapGestureRecognizer, object>(nameof(CommandParameter));

        public event EventHandler<TappedEventArgs> Tapped;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get; set; } = 1;

        public void SendTapped(View sender)
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public enum GestureStatus { Started, Running, Completed, Canceled }

    public partial class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx = 0, double totaly = 0)
        {
            StatusType = type; GestureId = gestureId; TotalX = totalx; TotalY = totaly;
        }

        public GestureStatus StatusType { get; }
        public int GestureId { get; }
        public double TotalX { get; }
        public double TotalY { get; }
    }

    public partial class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;

        public void SendPan(View sender, GestureStatus status, double totalX, double totalY)
            => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, 0, totalX, totalY));
    }

    public partial class SemanticProperties
    {
        public static readonly BindableProperty DescriptionProperty = BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties), null);
        public static readonly BindableProperty HintProperty = BindableProperty.CreateAttached("Hint", typeof(string), typeof(SemanticProperties), null);

        public static string GetDescription(BindableObject b) => (string)b.GetValue(DescriptionProperty);
        public static void SetDescription(BindableObject b, string value) => b.SetValue(DescriptionProperty, value);
    }

    public partial class AutomationProperties
    {
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties), null);
    }

    public sealed partial class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public abstract partial class TriggerBase : BindableObject
    {
        protected TriggerBase(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed partial class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
    }

    public partial class MenuFlyout : Element
    {
        public IList<Element> Items { get; } = new List<Element>();
    }

    public partial class MenuFlyoutItem : Element
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public partial class MenuFlyoutSubItem : MenuFlyoutItem
    {
        public IList<MenuFlyoutItem> Items { get; } = new List<MenuFlyoutItem>();
    }

    public partial class FlyoutBase
    {
        public static readonly BindableProperty ContextFlyoutProperty = BindableProperty.CreateAttached("ContextFlyout", typeof(MenuFlyout), typeof(FlyoutBase), null);
    }

    public partial class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The value for the platform the app runs on (this stand-in plays the Windows host: WinUI).</summary>
    public partial class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var on = onPlatform.Platforms.FirstOrDefault(p => p.Platform?.Contains("WinUI") == true);
            return on != null ? (T)on.Value : onPlatform.Default;
        }
    }

    public partial class OnIdiom<T>
    {
        public T Default { get; set; }
        public T Phone { get; set; }
        public T Tablet { get; set; }
        T _desktop;
        bool _hasDesktop;

        public T Desktop { get => _desktop; set { _desktop = value; _hasDesktop = true; } }

        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom._hasDesktop ? onIdiom._desktop : onIdiom.Default;
    }

    /// <summary>Named messages between objects (the code subscribes with a sender type and a message name).</summary>
    public static partial class MessagingCenter
    {
        static readonly List<(WeakReference Subscriber, string Message, Type SenderType, object Source, Action<object> Callback)> Subscriptions = new();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            lock (Subscriptions)
                Subscriptions.Add((new WeakReference(subscriber), message, typeof(TSender), source, o => callback((TSender)o)));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Action<object>> targets;
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = Subscriptions.Where(s => s.Message == message && s.SenderType.IsAssignableFrom(typeof(TSender)) && (s.Source == null || s.Source == sender))
                    .Select(s => s.Callback).ToList();
            }
            foreach (var t in targets)
                t(sender);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (Subscriptions)
                Subscriptions.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.SenderType == typeof(TSender));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }
}
