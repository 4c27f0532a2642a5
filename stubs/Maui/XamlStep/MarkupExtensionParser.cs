// Stands in for MAUI's XAML compiler: reads a markup extension written in an attribute,
// such as {Binding Path, Converter={StaticResource Key}, StringFormat='{0:g}'}.
using System.Collections.Generic;
using System.Text;

namespace XamlStep
{
    /// <summary>One markup extension: its (possibly prefixed) name, positional and named arguments.</summary>
    internal sealed class MarkupExtension
    {
        public string Prefix = "";
        public string Name = "";
        public readonly List<object> Positional = new List<object>();
        public readonly List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();

        /// <summary>The named argument (a string or a nested MarkupExtension), or null.</summary>
        public object Get(string name)
        {
            foreach (var pair in Named)
            {
                if (pair.Key == name)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public IEnumerable<object> Values()
        {
            foreach (var value in Positional)
            {
                yield return value;
            }
            foreach (var pair in Named)
            {
                yield return pair.Value;
            }
        }
    }

    internal static class MarkupExtensionParser
    {
        /// <summary>True when the attribute value is a markup extension (and not escaped by a leading {}).</summary>
        public static bool IsMarkup(string value)
        {
            var text = value.TrimStart();
            return text.StartsWith("{") && !text.StartsWith("{}");
        }

        /// <summary>Parses "{prefix:Name args}"; returns null when the text is not well formed.</summary>
        public static MarkupExtension Parse(string value)
        {
            var position = 0;
            var text = value.Trim();
            var result = ParseExtension(text, ref position);
            return result != null && position == text.Length ? result : null;
        }

        private static MarkupExtension ParseExtension(string text, ref int position)
        {
            if (position >= text.Length || text[position] != '{')
            {
                return null;
            }
            position++;
            SkipSpaces(text, ref position);
            var start = position;
            while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != '}' && text[position] != ',')
            {
                position++;
            }
            var typeName = text.Substring(start, position - start);
            if (typeName.Length == 0)
            {
                return null;
            }
            var extension = new MarkupExtension();
            var colon = typeName.IndexOf(':');
            if (colon >= 0)
            {
                extension.Prefix = typeName.Substring(0, colon);
                extension.Name = typeName.Substring(colon + 1);
            }
            else
            {
                extension.Name = typeName;
            }
            SkipSpaces(text, ref position);
            while (position < text.Length && text[position] != '}')
            {
                // name=value or a positional value
                var argumentStart = position;
                string name = null;
                var scan = position;
                while (scan < text.Length && text[scan] != '=' && text[scan] != ',' && text[scan] != '}' && text[scan] != '{' && text[scan] != '\'' && text[scan] != '"')
                {
                    scan++;
                }
                if (scan < text.Length && text[scan] == '=')
                {
                    name = text.Substring(argumentStart, scan - argumentStart).Trim();
                    position = scan + 1;
                    SkipSpaces(text, ref position);
                }
                var argument = ParseValue(text, ref position);
                if (argument == null)
                {
                    return null;
                }
                if (name == null)
                {
                    extension.Positional.Add(argument);
                }
                else
                {
                    extension.Named.Add(new KeyValuePair<string, object>(name, argument));
                }
                SkipSpaces(text, ref position);
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                    SkipSpaces(text, ref position);
                }
            }
            if (position >= text.Length)
            {
                return null;
            }
            position++;
            return extension;
        }

        private static object ParseValue(string text, ref int position)
        {
            if (position < text.Length && text[position] == '{' && !(position + 1 < text.Length && text[position + 1] == '}'))
            {
                return ParseExtension(text, ref position);
            }
            if (position < text.Length && (text[position] == '\'' || text[position] == '"'))
            {
                var quote = text[position++];
                var quoted = new StringBuilder();
                while (position < text.Length && text[position] != quote)
                {
                    if (text[position] == '\\' && position + 1 < text.Length)
                    {
                        position++;
                    }
                    quoted.Append(text[position++]);
                }
                if (position >= text.Length)
                {
                    return null;
                }
                position++;
                return quoted.ToString();
            }
            var raw = new StringBuilder();
            var depth = 0;
            while (position < text.Length)
            {
                var c = text[position];
                if (depth == 0 && (c == ',' || c == '}'))
                {
                    break;
                }
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (c == '\\' && position + 1 < text.Length)
                {
                    position++;
                    c = text[position];
                }
                raw.Append(c);
                position++;
            }
            var value = raw.ToString().Trim();
            return value.StartsWith("{}") ? value.Substring(2) : value;
        }

        private static void SkipSpaces(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }
    }
}
