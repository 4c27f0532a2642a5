// Stand-in for Microsoft.Maui.Controls.Xaml (and .Xaml.Internals / .Xaml.Diagnostics): the markup-extension
// contract, the extensions the XAML files name (checked by the XAML step, not evaluated at run time except
// where code calls ProvideValue), XamlCompilation/XamlFilePath attributes and the service provider.
namespace Microsoft.Maui.Controls.Xaml
{
    public partial interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public partial interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    [Flags]
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed partial class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed partial class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") => FilePath = filePath;
        public string FilePath { get; }
    }

    public sealed partial class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public Type DataType { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>Looks the key up in the application's resources.</summary>
    public sealed partial class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => Application.Current?.Resources.TryGetValue(Key, out var value) == true ? value
                : throw new KeyNotFoundException($"StaticResource not found for key {Key}");
    }

    public sealed partial class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => Application.Current?.Resources.TryGetValue(Key, out var value) == true ? value : null;
    }

    /// <summary>The Light or Dark value, for the theme the application shows now.</summary>
    public sealed partial class AppThemeBindingExtension : IMarkupExtension
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => (Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? Dark : Light) ?? Default;
    }

    public sealed partial class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var root = (serviceProvider as Internals.XamlServiceProvider)?.RootObject;
            return root?.GetType().GetField(Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(root);
        }
    }

    public sealed partial class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type Type { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider) => Type ?? Type.GetType(TypeName);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed partial class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    public sealed partial class RelativeSourceExtension : IMarkupExtension
    {
        public RelativeBindingSourceMode Mode { get; set; } = RelativeBindingSourceMode.FindAncestor;
        public Type AncestorType { get; set; }
        public int AncestorLevel { get; set; } = 1;

        public object ProvideValue(IServiceProvider serviceProvider) => new RelativeBindingSource(Mode, AncestorType, AncestorLevel);
    }

    public sealed partial class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => Desktop ?? Default;
    }

    public sealed partial class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object WinUI { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object MacCatalyst { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => WinUI ?? Default;
    }
}

namespace Microsoft.Maui.Controls
{
    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed partial class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode; AncestorType = ancestorType; AncestorLevel = ancestorLevel;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
    }
}

namespace Microsoft.Maui.Controls.Xaml.Internals
{
    /// <summary>The service provider a markup extension gets: knows the root object of the XAML.</summary>
    public partial class XamlServiceProvider : IServiceProvider
    {
        readonly Dictionary<Type, object> _services = new();

        public XamlServiceProvider() { }
        public XamlServiceProvider(object rootObject) => RootObject = rootObject;

        public object RootObject { get; }

        public void Add(Type type, object service) => _services[type] = service;
        public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out var s) ? s : null;
    }
}

namespace Microsoft.Maui.Controls.Xaml.Diagnostics
{
    /// <summary>Namespace placeholder: the app names this namespace in a using.</summary>
    public static partial class VisualDiagnostics { }
}
