// Stands in for MAUI's XAML compiler: maps a XAML xmlns and element name to the CLR type,
// looking the name up in the compilation the way MAUI's XmlnsDefinitions do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlStep
{
    /// <summary>A resolved (or not found) type reference, always written fully qualified.</summary>
    internal sealed class XamlType
    {
        /// <summary>global::-qualified C# name.</summary>
        public string CSharpName;

        /// <summary>The symbol, or null when the compilation has no such type.</summary>
        public INamedTypeSymbol Symbol;

        /// <summary>True for the built-in x: types (x:String, x:Double...).</summary>
        public bool IsIntrinsic;
    }

    internal sealed class XamlTypeResolver
    {
        public const string MauiXmlns = "http://schemas.microsoft.com/dotnet/2021/maui";
        public const string XamlXmlns = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string ToolkitXmlns = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";

        private static readonly string[] MauiNamespaces =
        {
            "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics",
            "Microsoft.Maui", "Microsoft.Maui.Controls.Xaml",
        };

        private static readonly string[] ToolkitNamespaces =
        {
            "CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters",
            "CommunityToolkit.Maui.Layouts", "CommunityToolkit.Maui.ImageSources", "CommunityToolkit.Maui.Extensions",
            "CommunityToolkit.Maui",
        };

        private static readonly Dictionary<string, string> XamlIntrinsics = new Dictionary<string, string>
        {
            { "String", "string" }, { "Double", "double" }, { "Int32", "int" }, { "Int64", "long" },
            { "Int16", "short" }, { "Boolean", "bool" }, { "Single", "float" }, { "Decimal", "decimal" },
            { "Char", "char" }, { "Byte", "byte" }, { "Object", "object" }, { "TimeSpan", "global::System.TimeSpan" },
            { "DateTime", "global::System.DateTime" }, { "Uri", "global::System.Uri" }, { "Array", "global::System.Array" },
        };

        private readonly Compilation _compilation;

        public XamlTypeResolver(Compilation compilation)
        {
            _compilation = compilation;
        }

        /// <summary>The CLR namespaces an xmlns maps to; null when the xmlns is not one of types (design, markup-compatibility).</summary>
        public static string[] ClrNamespaces(string xmlns)
        {
            if (xmlns == MauiXmlns)
            {
                return MauiNamespaces;
            }
            if (xmlns == ToolkitXmlns)
            {
                return ToolkitNamespaces;
            }
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var clr = xmlns.Substring("clr-namespace:".Length);
                var semicolon = clr.IndexOf(';');
                return new[] { (semicolon >= 0 ? clr.Substring(0, semicolon) : clr).Trim() };
            }
            return null;
        }

        /// <summary>True when the xmlns names types the step knows how to look up (or the x: intrinsics).</summary>
        public static bool IsTypeXmlns(string xmlns)
        {
            return xmlns == XamlXmlns || ClrNamespaces(xmlns) != null;
        }

        /// <summary>
        /// Looks a type up. For elements the plain name is tried before "NameExtension"; for markup extensions the
        /// other way round. Returns null when the xmlns names no types.
        /// </summary>
        public XamlType Resolve(string xmlns, string name, bool markupExtension)
        {
            if (xmlns == XamlXmlns)
            {
                return XamlIntrinsics.TryGetValue(name, out var intrinsic)
                    ? new XamlType { CSharpName = intrinsic, IsIntrinsic = true }
                    : null;
            }
            var namespaces = ClrNamespaces(xmlns);
            if (namespaces == null)
            {
                return null;
            }
            var names = markupExtension ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
            foreach (var clrNamespace in namespaces)
            {
                foreach (var candidate in names)
                {
                    var symbol = Lookup(clrNamespace + "." + candidate);
                    if (symbol != null)
                    {
                        return new XamlType { CSharpName = "global::" + clrNamespace + "." + candidate, Symbol = symbol };
                    }
                }
            }
            // Not found: name the first candidate so the compiler's error says what is missing.
            return new XamlType { CSharpName = "global::" + namespaces[0] + "." + names[0] };
        }

        /// <summary>Resolves "prefix:Name" (or "Name" in the default xmlns) in the scope of an element.</summary>
        public XamlType ResolvePrefixed(XElement scope, string prefixedName, bool markupExtension)
        {
            var colon = prefixedName.IndexOf(':');
            var prefix = colon >= 0 ? prefixedName.Substring(0, colon).Trim() : "";
            var name = (colon >= 0 ? prefixedName.Substring(colon + 1) : prefixedName).Trim();
            var xmlns = prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
            return xmlns == null || name.Length == 0 ? null : Resolve(xmlns.NamespaceName, name, markupExtension);
        }

        public INamedTypeSymbol Lookup(string metadataName)
        {
            var symbol = _compilation.GetTypeByMetadataName(metadataName);
            if (symbol != null)
            {
                return symbol;
            }
            // Ambiguous between assemblies: prefer the one this compilation can see.
            return _compilation.GetTypesByMetadataName(metadataName)
                .FirstOrDefault(t => _compilation.IsSymbolAccessibleWithin(t, _compilation.Assembly));
        }
    }
}
