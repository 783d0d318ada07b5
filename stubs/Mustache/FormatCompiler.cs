// Stand-in for mustache-sharp (not served): renders {{name.path}} values, {{#section}}…{{/section}} blocks
// (shown when the value is set and not false or empty, once per item of a list, with the value as scope)
// and the inline tags registered by name ({{#name 'literal' key}}).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Mustache
{
    public class TagParameter
    {
        public TagParameter(string parameterName)
        {
            Name = parameterName;
        }

        public string Name { get; }

        public bool IsRequired { get; set; }

        public object DefaultValue { get; set; }
    }

    public abstract class InlineTagDefinition
    {
        protected InlineTagDefinition(string tagName)
        {
            Name = tagName;
        }

        public string Name { get; }

        protected virtual IEnumerable<TagParameter> GetParameters()
        {
            return Enumerable.Empty<TagParameter>();
        }

        public virtual void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
        {
        }

        internal Dictionary<string, object> BindArguments(IList<string> args, Scope scope)
        {
            var parameters = GetParameters().ToList();
            if (args.Count > parameters.Count)
                throw new FormatException("Too many arguments for the tag " + Name + ".");
            var bound = new Dictionary<string, object>();
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i < args.Count)
                    bound[parameters[i].Name] = Scope.IsLiteral(args[i]) ? args[i].Substring(1, args[i].Length - 2) : scope.Find(args[i]);
                else if (parameters[i].IsRequired)
                    throw new FormatException("The tag " + Name + " needs the argument " + parameters[i].Name + ".");
                else
                    bound[parameters[i].Name] = parameters[i].DefaultValue;
            }
            return bound;
        }
    }

    /// <summary>
    /// The values a template sees: the object rendered, then the objects of the sections it is inside.
    /// </summary>
    public class Scope
    {
        private readonly object _source;
        private readonly Scope _parent;

        public Scope(object source, Scope parent = null)
        {
            _source = source;
            _parent = parent;
        }

        /// <summary>
        /// The value of a dotted path ("Host.PreferredName", "." for the scope's own object); null when there is none.
        /// </summary>
        public object Find(string name)
        {
            if (name == ".")
                return _source;
            var parts = name.Split('.');
            if (TryGet(_source, parts[0], out var value))
                return parts.Skip(1).Aggregate(value, (current, part) => TryGet(current, part, out var next) ? next : null);
            return _parent?.Find(name);
        }

        internal static bool IsLiteral(string arg)
        {
            return arg.Length >= 2 && (arg[0] == '\'' || arg[0] == '"') && arg[arg.Length - 1] == arg[0];
        }

        private static bool TryGet(object source, string member, out object value)
        {
            value = null;
            if (source == null)
                return false;
            if (source is IDictionary dictionary)
            {
                if (!dictionary.Contains(member))
                    return false;
                value = dictionary[member];
                return true;
            }
            var property = source.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(source);
                return true;
            }
            var field = source.GetType().GetField(member, BindingFlags.Public | BindingFlags.Instance);
            if (field == null)
                return false;
            value = field.GetValue(source);
            return true;
        }
    }

    public class FormatCompiler
    {
        private static readonly Regex Tag = new Regex(@"{{(.*?)}}", RegexOptions.Singleline);
        private static readonly Regex Argument = new Regex(@"'[^']*'|""[^""]*""|\S+");

        private readonly Dictionary<string, InlineTagDefinition> _tags = new Dictionary<string, InlineTagDefinition>();

        public void RegisterTag(InlineTagDefinition definition, bool isTopLevel)
        {
            _tags[definition.Name] = definition;
        }

        public Generator Compile(string format)
        {
            var root = new List<Action<TextWriter, Scope>>();
            var open = new Stack<(string Name, List<Action<TextWriter, Scope>> Parts)>();
            var parts = root;
            int at = 0;
            foreach (Match match in Tag.Matches(format ?? string.Empty))
            {
                var text = format.Substring(at, match.Index - at);
                parts.Add((writer, scope) => writer.Write(text));
                at = match.Index + match.Length;
                var args = Argument.Matches(match.Groups[1].Value).Cast<Match>().Select(m => m.Value).ToList();
                if (args.Count == 0)
                    throw new FormatException("An empty tag at " + match.Index + ".");
                var name = args[0];
                args.RemoveAt(0);
                if (_tags.TryGetValue(name, out var definition))
                    parts.Add((writer, scope) => definition.GetText(writer, definition.BindArguments(args, scope), scope));
                else if (name.StartsWith("#", StringComparison.Ordinal))
                {
                    open.Push((name.Substring(1), parts));
                    parts = new List<Action<TextWriter, Scope>>();
                }
                else if (name.StartsWith("/", StringComparison.Ordinal))
                {
                    if (open.Count == 0 || open.Peek().Name != name.Substring(1))
                        throw new FormatException("The tag {{" + name + "}} closes no open section.");
                    var section = open.Pop();
                    var body = parts;
                    parts = section.Parts;
                    parts.Add((writer, scope) => RenderSection(writer, scope, scope.Find(section.Name), body));
                }
                else if (!name.StartsWith("!", StringComparison.Ordinal))
                    parts.Add((writer, scope) => writer.Write(scope.Find(name)?.ToString() ?? string.Empty));
            }
            if (open.Count > 0)
                throw new FormatException("The section {{#" + open.Peek().Name + "}} is not closed.");
            var rest = format?.Substring(at) ?? string.Empty;
            root.Add((writer, scope) => writer.Write(rest));
            return new Generator(root);
        }

        private static void RenderSection(TextWriter writer, Scope scope, object value, List<Action<TextWriter, Scope>> body)
        {
            if (value == null || false.Equals(value) || "".Equals(value))
                return;
            var items = value is IEnumerable list && !(value is string) && !(value is IDictionary) ? list.Cast<object>() : new[] { value };
            foreach (var item in items)
            {
                var inner = new Scope(item, scope);
                body.ForEach(part => part(writer, inner));
            }
        }
    }

    public class Generator
    {
        private readonly List<Action<TextWriter, Scope>> _parts;

        internal Generator(List<Action<TextWriter, Scope>> parts)
        {
            _parts = parts;
        }

        public string Render(object source)
        {
            var writer = new StringWriter();
            var scope = new Scope(source);
            _parts.ForEach(part => part(writer, scope));
            return writer.ToString();
        }
    }
}
