/*
 * Builds typed, compiled-style bindings from a `ChatMessage` (or a plain string) to the page's
 * controls, one factory per binding site, each taking the markup `BindingExtension` for its
 * converter settings. Each binding pairs a getter lambda, an optional setter and a list of
 * (object, property name) pairs that tell `TypedBinding` which `PropertyChanged` events to watch.
 * Properties reached through `Result` share `SetTinyData` and `ResultHandlers`, so they react both
 * when `Result` is replaced and when its own property changes.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using ObleVex.Core.Models;
using LannoTro.Controls;
using LannoTro.Models;

namespace LannoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchView : AppContentPage
    {
        internal static BindingBase MessageTextBinding(BindingExtension extension)
        {
            // The getter always reports success, and the single handler listens for "Text" changes
            // on the message itself.
            return new TypedBinding<ChatMessage, string>(
                source => (source.Text, true),
                (source, value) => source.Text = value,
                new[] { Handler(source => source, "Text") });
        }

        internal static BindingBase TinyDataBinding(BindingExtension extension)
        {
            // When `Result` is null, the getter still reports success, so the target receives null
            // instead of failing the lookup.
            var binding = new TypedBinding<ChatMessage, byte[]>(
                source => (source.Result?.TinyData, true),
                SetTinyData,
                ResultHandlers("TinyData"));
            // Only the converter is carried over from the markup extension; any converter
            // parameter is not applied here.
            binding.Converter = extension.Converter;
            return binding;
        }

        internal static BindingBase SecondTinyDataBinding(BindingExtension extension)
        {
            var binding = new TypedBinding<ChatMessage, byte[]>(
                source => (source.Result?.TinyData, true),
                SetTinyData,
                ResultHandlers("TinyData"));
            binding.Converter = extension.Converter;
            return binding;
        }

        internal static BindingBase TinyDataWithParameterBinding(BindingExtension extension)
        {
            var binding = new TypedBinding<ChatMessage, byte[]>(
                source => (source.Result?.TinyData, true),
                SetTinyData,
                ResultHandlers("TinyData"));
            binding.Converter = extension.Converter;
            // This variant also forwards the converter parameter, so the converter receives
            // whatever value the markup supplied.
            binding.ConverterParameter = extension.ConverterParameter;
            return binding;
        }

        internal static BindingBase ResultWithConverterBinding(BindingExtension extension)
        {
            var binding = new TypedBinding<ChatMessage, SearchResultItem>(
                source => (source.Result, true),
                null,
                new[] { Handler(source => source, "Result") });
            binding.Converter = extension.Converter;
            return binding;
        }

        internal static BindingBase FileNameBinding(BindingExtension extension)
        {
            return new TypedBinding<ChatMessage, string>(
                source => (source.Result?.FileName, true),
                (source, value) =>
                {
                    var result = source.Result;
                    // Without this guard, a write while `Result` is null would throw; instead the
                    // value is silently dropped.
                    if (result != null)
                        result.FileName = value;
                },
                ResultHandlers("FileName"));
        }

        internal static BindingBase FileSizeDisplayBinding(BindingExtension extension)
        {
            return new TypedBinding<ChatMessage, string>(
                source => (source.Result?.FileSizeDisplay, true),
                null,
                ResultHandlers("FileSizeDisplay"));
        }

        internal static BindingBase ResultBinding(BindingExtension extension)
        {
            return new TypedBinding<ChatMessage, SearchResultItem>(
                source => (source.Result, true),
                null,
                new[] { Handler(source => source, "Result") });
        }

        internal static BindingBase SecondMessageTextBinding(BindingExtension extension)
        {
            return new TypedBinding<ChatMessage, string>(
                source => (source.Text, true),
                (source, value) => source.Text = value,
                new[] { Handler(source => source, "Text") });
        }

        internal static BindingBase TagsBinding(BindingExtension extension)
        {
            return new TypedBinding<ChatMessage, ObservableCollection<string>>(
                source => (source.Tags, true),
                null,
                new[] { Handler(source => source, "Tags") });
        }

        internal static BindingBase SelfBinding(BindingExtension extension)
        {
            return new TypedBinding<string, string>(
                source => (source, true),
                null,
                Array.Empty<Tuple<Func<string, object>, string>>());
        }

        private static void SetTinyData(ChatMessage source, byte[] value)
        {
            // `Result` is read once into a local so the null check and the assignment see the same
            // object.
            var result = source.Result;
            if (result != null)
                result.TinyData = value;
        }

        private static Tuple<Func<ChatMessage, object>, string> Handler(Func<ChatMessage, object> part, string propertyName)
        {
            // The function picks the object whose `PropertyChanged` is watched, and the name is
            // the property on it that triggers a refresh.
            return Tuple.Create(part, propertyName);
        }

        private static Tuple<Func<ChatMessage, object>, string>[] ResultHandlers(string propertyName)
        {
            // The chain runs from root to leaf. For "FileName", a "Result" change on the message
            // re-reads the value and moves the subscription to the new result, while a "FileName"
            // change on the current result just refreshes it.
            return new[]
            {
                Handler(source => source, "Result"),
                Handler(source => source.Result, propertyName)
            };
        }
    }
}
