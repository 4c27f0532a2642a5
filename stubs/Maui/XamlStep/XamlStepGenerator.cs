// Stands in for MAUI's XAML compiler (XamlG/XamlC): for each .xaml of the app that has an x:Class it generates
// the partial class: a field per x:Name outside templates, and InitializeComponent(), which creates those elements
// and fills Resources with the keyed entries of the page's ResourceDictionary and of the dictionaries it merges by
// Source. It also writes checks that never run but make the build fail where a XAML names what does not exist:
// element types and markup extensions (typeof), event handlers (nameof) and the first segment of each {Binding}
// path against the x:DataType in scope (nameof). Bindings and property values are not applied at run time.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace XamlStep
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlStepGenerator : IIncrementalGenerator
    {
        internal static readonly DiagnosticDescriptor MalformedXaml = new DiagnosticDescriptor(
            "XAMLSTEP001", "XAML cannot be read", "{0}", "XamlStep", DiagnosticSeverity.Error, true);

        internal static readonly DiagnosticDescriptor MalformedMarkup = new DiagnosticDescriptor(
            "XAMLSTEP002", "Markup extension cannot be read", "{0}", "XamlStep", DiagnosticSeverity.Error, true);

        internal static readonly DiagnosticDescriptor MissingDictionary = new DiagnosticDescriptor(
            "XAMLSTEP003", "Merged ResourceDictionary not found", "{0}", "XamlStep", DiagnosticSeverity.Error, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider
                .Where(text => text.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((text, cancellationToken) => new KeyValuePair<string, string>(text.Path, text.GetText(cancellationToken)?.ToString()))
                .Collect();
            var projectDirectory = context.AnalyzerConfigOptionsProvider
                .Select((options, _) => options.GlobalOptions.TryGetValue("build_property.projectdir", out var directory) ? directory : null);
            context.RegisterSourceOutput(xamls.Combine(context.CompilationProvider).Combine(projectDirectory),
                (production, input) => Execute(production, input.Left.Left, input.Left.Right, input.Right));
        }

        private static void Execute(SourceProductionContext production, ImmutableArray<KeyValuePair<string, string>> texts, Compilation compilation, string projectDirectory)
        {
            var documents = new Dictionary<string, XamlDocument>(StringComparer.Ordinal);
            var baseDirectory = Normalize(projectDirectory ?? "").TrimEnd('/') + "/";
            foreach (var text in texts)
            {
                if (text.Value == null)
                {
                    continue;
                }
                var path = Normalize(text.Key);
                try
                {
                    var document = XDocument.Parse(text.Value, LoadOptions.SetLineInfo);
                    documents[path] = new XamlDocument(path, path.StartsWith(baseDirectory, StringComparison.Ordinal) ? path.Substring(baseDirectory.Length) : path, document);
                }
                catch (XmlException exception)
                {
                    production.ReportDiagnostic(Diagnostic.Create(MalformedXaml,
                        At(path, exception.LineNumber, exception.LinePosition), exception.Message));
                }
            }

            var resolver = new XamlTypeResolver(compilation);
            foreach (var document in documents.Values.OrderBy(d => d.Path, StringComparer.Ordinal))
            {
                var xClass = document.Root.Attribute(Xaml.X + "Class")?.Value;
                if (string.IsNullOrWhiteSpace(xClass))
                {
                    continue;
                }
                var emitter = new ClassEmitter(production, compilation, resolver, documents, baseDirectory, document, xClass.Trim());
                production.AddSource(HintName(document.RelativePath), SourceText.From(emitter.Emit(), Encoding.UTF8));
            }
        }

        internal static Location At(string path, int line, int column)
        {
            var position = new LinePosition(Math.Max(line - 1, 0), Math.Max(column - 1, 0));
            return Location.Create(path, default(TextSpan), new LinePositionSpan(position, position));
        }

        internal static string Normalize(string path)
        {
            try
            {
                return Path.GetFullPath(path).Replace('\\', '/');
            }
            catch (Exception)
            {
                return path.Replace('\\', '/');
            }
        }

        private static string HintName(string relativePath)
        {
            var name = new StringBuilder();
            foreach (var c in relativePath)
            {
                name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '_' ? c : '_');
            }
            return name + ".g.cs";
        }
    }

    internal static class Xaml
    {
        public static readonly XNamespace X = XamlTypeResolver.XamlXmlns;
        public static readonly XNamespace Maui = XamlTypeResolver.MauiXmlns;

        public static int Line(IXmlLineInfo info)
        {
            return info != null && info.HasLineInfo() ? info.LineNumber : 0;
        }

        public static int Column(IXmlLineInfo info)
        {
            return info != null && info.HasLineInfo() ? info.LinePosition : 0;
        }

        public static bool IsIdentifier(string text)
        {
            if (string.IsNullOrEmpty(text) || !(char.IsLetter(text[0]) || text[0] == '_'))
            {
                return false;
            }
            return text.All(c => char.IsLetterOrDigit(c) || c == '_');
        }
    }

    internal sealed class XamlDocument
    {
        public XamlDocument(string path, string relativePath, XDocument document)
        {
            Path = path;
            RelativePath = relativePath;
            Document = document;
        }

        public string Path { get; }

        public string RelativePath { get; }

        public XDocument Document { get; }

        public XElement Root => Document.Root;
    }
}
