// Stand-in for Microsoft.Maui.Controls: DataTemplate / DataTemplateSelector, BindableLayout (makes a layout's
// children from its items and template), ResourceDictionary, Behavior, Command, gesture recognisers and their
// event args, SemanticProperties.Description, the setter and trigger types the XAML names, ContentProperty.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public partial class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;

        public Func<object> LoadTemplate { get; set; }

        /// <summary>
        /// A template with no LoadTemplate gives null here, whereas MAUI's CreateContent throws
        /// InvalidOperationException.
        /// </summary>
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
        /// <summary>
        /// Only a getter exists for the selector here. MAUI's BindableLayout also has
        /// SetItemTemplateSelector and an EmptyView, which this stub lacks.
        /// </summary>
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);

        static void OnItemsSourceChanged(Layout layout, IEnumerable oldSource, IEnumerable newSource)
        {
            var handler = (NotifyCollectionChangedEventHandler)layout.GetValue(CollectionHandlerProperty);
            if (oldSource is INotifyCollectionChanged oldNotify && handler != null)
                oldNotify.CollectionChanged -= handler;
            if (newSource is INotifyCollectionChanged newNotify)
            {
                // Any change to the collection rebuilds every child here. MAUI's BindableLayout
                // adds, removes, replaces or moves only the children the change touches.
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

    /// <summary>Keyed resources (the XAML step adds the entries of merged dictionaries here too).</summary>
    public partial class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new();

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _inner[key] = value;
        }

        public bool TryGetValue(string key, out object value) => _inner.TryGetValue(key, out value);

        public void Add(string key, object value) => _inner.Add(key, value);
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

    /// <summary>A behavior: the app overrides its hooks; nothing attaches one here (XAML is not applied at run time).</summary>
    public abstract partial class Behavior : BindableObject { }

    public abstract partial class Behavior<T> : Behavior where T : BindableObject
    {
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public partial class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;
        public Command(Action execute) : this(_ => execute(), null) { }
        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Nothing raises CanExecuteChanged here. MAUI's Command raises it from ChangeCanExecute,
        /// which this class does not have.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
    }

    public partial interface IGestureRecognizer { }

    public partial class GestureRecognizer : Element, IGestureRecognizer { }

    public partial class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;

        public object Parameter { get; }
    }

    /// <summary>A tap: SendTapped raises Tapped and runs Command (what the user's tap would do).</summary>
    public sealed partial class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = Bp.Create<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Create<TapGestureRecognizer, object>(nameof(CommandParameter));

        public event EventHandler<TappedEventArgs> Tapped;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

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
        /// <summary>
        /// No constructor sets these, so StatusType stays Started and TotalY stays zero. MAUI's
        /// args are built with these values and also carry TotalX and GestureId.
        /// </summary>
        public GestureStatus StatusType { get; }
        public double TotalY { get; }
    }

    public partial class PanGestureRecognizer : GestureRecognizer
    {
#pragma warning disable CS0067 // named by the XAML's handlers (the XAML step checks them); nothing raises it here
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
#pragma warning restore CS0067
    }

    public partial class SemanticProperties
    {
        public static readonly BindableProperty DescriptionProperty = BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties), null);
    }

    public sealed partial class Setter { }

    public abstract partial class TriggerBase : BindableObject { }

    public sealed partial class DataTrigger : TriggerBase { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }
}
