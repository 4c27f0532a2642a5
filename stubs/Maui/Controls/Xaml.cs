// Stand-in for Microsoft.Maui.Controls.Xaml (and .Xaml.Internals): the markup-extension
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

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>The Light or Dark value, for the theme the application shows now.</summary>
    public sealed partial class AppThemeBindingExtension : IMarkupExtension
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        /// <summary>
        /// Picks a value once for the current theme; MAUI's AppThemeBindingExtension instead
        /// returns a binding that follows later theme changes.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
            => (Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? Dark : Light) ?? Default;
    }

    public sealed partial class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type Type { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider) => Type ?? Type.GetType(TypeName);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Microsoft.Maui.Controls.Xaml.Internals
{
    /// <summary>The service provider a markup extension gets: knows the root object of the XAML and offers no services.</summary>
    public partial class XamlServiceProvider : IServiceProvider
    {
        public XamlServiceProvider(object rootObject) => RootObject = rootObject;

        public object RootObject { get; }
        /// <summary>
        /// Always null in this stub; MAUI's provider supplies services such as IProvideValueTarget.
        /// </summary>
        public object GetService(Type serviceType) => null;
    }
}
