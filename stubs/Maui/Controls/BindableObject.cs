// Stand-in for Microsoft.Maui.Controls: BindableObject / BindableProperty (a real per-instance value store
// with defaults, coercion, validation, propertyChanging/propertyChanged callbacks and PropertyChanged events),
// Element (parent/child tree, BindingContext inheritance, handler slot) and the binding types.
// Bindings are recorded on the object, not applied.
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed partial class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsAttached { get; private init; }

        internal BindingPropertyChangedDelegate PropertyChanged { get; private init; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; private init; }
        internal ValidateValueDelegate ValidateValue { get; private init; }
        internal CoerceValueDelegate CoerceValue { get; private init; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; private init; }

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode)
            {
                ValidateValue = validateValue,
                PropertyChanged = propertyChanged,
                PropertyChanging = propertyChanging,
                CoerceValue = coerceValue,
                DefaultValueCreator = defaultValueCreator,
            };

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode)
            {
                ValidateValue = validateValue,
                PropertyChanged = propertyChanged,
                PropertyChanging = propertyChanging,
                CoerceValue = coerceValue,
                DefaultValueCreator = defaultValueCreator,
                IsAttached = true,
            };

        /// <summary>Makes a value fit the property's type where a plain conversion exists (int to double, string to enum...).</summary>
        internal object Convert(object value)
        {
            if (value == null || ReturnType.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
            if (target.IsEnum && value is string s)
                return Enum.Parse(target, s, true);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            var implicitOp = target.GetMethods().Concat(value.GetType().GetMethods())
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            throw new ArgumentException($"Value of type {value.GetType().Name} is not assignable to property {PropertyName} of type {ReturnType.Name}");
        }

        public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
    }

    public abstract partial class BindableObject : INotifyPropertyChanged
    {
        readonly object _lock = new object();
        readonly Dictionary<BindableProperty, object> _values = new();
        readonly Dictionary<BindableProperty, BindingBase> _bindings = new();
        bool _contextInherited = true;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.OnBindingContextChanged());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set
            {
                _contextInherited = false;
                SetValue(BindingContextProperty, value);
            }
        }

        public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

        public object GetValue(BindableProperty property)
        {
            ArgumentNullException.ThrowIfNull(property);
            lock (_lock)
            {
                if (_values.TryGetValue(property, out var value))
                    return value;
                if (property.DefaultValueCreator != null)
                {
                    value = property.DefaultValueCreator(this);
                    _values[property] = value;
                    return value;
                }
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            ArgumentNullException.ThrowIfNull(property);
            value = property.Convert(value);
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));

            var oldValue = GetValue(property);
            bool isSet;
            lock (_lock) isSet = _values.ContainsKey(property);
            if (isSet && Equals(oldValue, value))
                return;
            if (!isSet && Equals(oldValue, value))
            {
                lock (_lock) _values[property] = value;
                return;
            }

            property.PropertyChanging?.Invoke(this, oldValue, value);
            OnPropertyChanging(property.PropertyName);
            lock (_lock) _values[property] = value;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, oldValue, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            ArgumentNullException.ThrowIfNull(targetProperty);
            lock (_lock) _bindings[targetProperty] = binding ?? throw new ArgumentNullException(nameof(binding));
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || !bindable._contextInherited)
                return;
            bindable.SetValue(BindingContextProperty, value);
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    /// <summary>An element of the visual tree: parent, logical children and BindingContext inheritance.</summary>
    public partial class Element : BindableObject, IElement
    {
        readonly List<Element> _logicalChildren = new();
        Element _parent;
        IElementHandler _handler;

        public event EventHandler ParentChanged;
        public event EventHandler HandlerChanged;
        public event EventHandler<HandlerChangingEventArgs> HandlerChanging;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;
                _parent = value;
                if (value != null)
                    SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IElementHandler Handler
        {
            get => _handler;
            set
            {
                if (_handler == value)
                    return;
                var old = _handler;
                OnHandlerChanging(new HandlerChangingEventArgs(old, value));
                HandlerChanging?.Invoke(this, new HandlerChangingEventArgs(old, value));
                _handler = value;
                value?.SetVirtualView(this);
                OnHandlerChanged();
                HandlerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal IReadOnlyList<Element> LogicalChildrenInternal
        {
            get { lock (_logicalChildren) return _logicalChildren.ToList(); }
        }

        /// <summary>
        /// Only updates the list and Parent. No ChildAdded or ChildRemoved event is raised and no
        /// OnChildAdded override is called, unlike MAUI's Element.
        /// </summary>
        internal void AddLogicalChild(Element child)
        {
            if (child == null)
                return;
            lock (_logicalChildren)
            {
                if (!_logicalChildren.Contains(child))
                    _logicalChildren.Add(child);
            }
            child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null)
                return;
            bool removed;
            lock (_logicalChildren) removed = _logicalChildren.Remove(child);
            if (removed && child.Parent == this)
                child.Parent = null;
        }

        protected virtual void OnParentSet() { }
        protected virtual void OnHandlerChanging(HandlerChangingEventArgs args) { }
        protected virtual void OnHandlerChanged() { }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildrenInternal)
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }
    }

    public partial class HandlerChangingEventArgs : EventArgs
    {
        public HandlerChangingEventArgs(IElementHandler oldHandler, IElementHandler newHandler)
        {
            OldHandler = oldHandler; NewHandler = newHandler;
        }

        public IElementHandler OldHandler { get; }
        public IElementHandler NewHandler { get; }
    }

    public partial class NavigableElement : Element { }

    public partial interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract partial class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public sealed partial class Binding : BindingBase
    {
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>The typed SetBinding, string-path SetBinding and app-theme value helpers.</summary>
    public static partial class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        public static void SetBinding<TSource, TProperty>(this BindableObject self, BindableProperty targetProperty,
            Func<TSource, TProperty> getter, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null,
            object fallbackValue = null, object targetNullValue = null)
            => self.SetBinding(targetProperty, new Internals.TypedBinding<TSource, TProperty>(s => (getter(s), true), null, null)
            {
                Mode = mode, Converter = converter, ConverterParameter = converterParameter, StringFormat = stringFormat,
                Source = source, FallbackValue = fallbackValue, TargetNullValue = targetNullValue,
            });

        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Microsoft.Maui.Graphics.Color light, Microsoft.Maui.Graphics.Color dark)
            => self.SetAppTheme(targetProperty, light, dark);

        /// <summary>Sets the value for the theme the application shows now.</summary>
        public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
        {
            // Picks the value for the theme in force at this call and sets it once. Unlike MAUI's
            // AppThemeBinding, it does not follow a later theme change, so RequestedThemeChanged
            // leaves the property as it was.
            var isDark = Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
            self.SetValue(targetProperty, isDark ? dark : light);
        }
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public abstract partial class TypedBindingBase : BindingBase
    {
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>A compiled binding: getter, setter and the property-changed handlers along the path.</summary>
    public sealed partial class TypedBinding<TSource, TProperty> : TypedBindingBase
    {
        public TypedBinding(Func<TSource, (TProperty value, bool success)> getter, Action<TSource, TProperty> setter,
            Tuple<Func<TSource, object>, string>[] handlers)
        {
            Getter = getter ?? throw new ArgumentNullException(nameof(getter));
            Setter = setter;
            Handlers = handlers;
        }

        public Func<TSource, (TProperty value, bool success)> Getter { get; }
        public Action<TSource, TProperty> Setter { get; }
        public Tuple<Func<TSource, object>, string>[] Handlers { get; }
    }
}
