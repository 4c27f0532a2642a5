/*
 * A XAML markup extension that binds the target one-way to the shared localization manager's
 * indexer for Key. For example, Key "Save" becomes the binding path "[Save]".
 */
using Microsoft.Maui.Controls.Xaml;
using LannoTro.Services;

namespace LannoTro.Controls;
[ContentProperty(nameof(Key))]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Key { get; set; }=string.Empty;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
        => new Binding($"[{Key}]", mode: BindingMode.OneWay, source: LocalizationResourceManager.Instance);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        => ProvideValue(serviceProvider);
}
