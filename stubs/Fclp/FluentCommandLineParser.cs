// Stand-in for FluentCommandLineParser (Fclp, not served): options are set up on the properties of an object and read
// from the command line as "--name value", "--name=value" or "--name:value" ("-name" too); a bool option given without
// a value is true. Arguments that name no option set up are passed over; values lose their enclosing double quotes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fclp
{
    public class FluentCommandLineParser<T> where T : new()
    {
        readonly List<Option> options = new List<Option>();

        public bool IsCaseSensitive { get; set; } = true;

        public T Object { get; } = new T();

        public Option Setup<TProperty>(Expression<Func<T, TProperty>> property)
        {
            var option = new Option((PropertyInfo)((MemberExpression)property.Body).Member);
            options.Add(option);
            return option;
        }

        public ParserResult Parse(string[] args)
        {
            var result = new ParserResult();
            var comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var given = new HashSet<Option>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-", StringComparison.Ordinal))
                    continue;
                string name = args[i].TrimStart('-');
                string value = null;
                int split = name.IndexOfAny(new[] { '=', ':' });
                if (split >= 0)
                {
                    value = name.Substring(split + 1);
                    name = name.Substring(0, split);
                }
                var option = options.FirstOrDefault(o => string.Equals(o.Name, name, comparison));
                if (option == null)
                    continue;
                bool isBool = option.Property.PropertyType == typeof(bool);
                if (value == null && i + 1 < args.Length && !args[i + 1].StartsWith("-", StringComparison.Ordinal) && (!isBool || bool.TryParse(args[i + 1], out _)))
                    value = args[++i];
                if (value == null && isBool)
                    value = bool.TrueString;
                if (value == null)
                {
                    result.Errors.Add("Option '" + name + "' needs a value.");
                    continue;
                }
                if (value.Length > 1 && value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
                    value = value.Substring(1, value.Length - 2);
                try
                {
                    option.Property.SetValue(Object, Convert.ChangeType(value, option.Property.PropertyType));
                    given.Add(option);
                }
                catch (FormatException)
                {
                    result.Errors.Add("Option '" + name + "' cannot take the value '" + value + "'.");
                }
            }
            foreach (var option in options.Where(o => o.HasDefault && !given.Contains(o)))
                option.Property.SetValue(Object, option.Default);
            return result;
        }

        public class Option
        {
            internal Option(PropertyInfo property)
            {
                Property = property;
                Name = property.Name;
            }

            internal PropertyInfo Property { get; }

            internal string Name { get; private set; }

            internal object Default { get; private set; }

            internal bool HasDefault { get; private set; }

            public string Description { get; private set; }

            public Option As(string name)
            {
                Name = name;
                return this;
            }

            public Option SetDefault(object value)
            {
                Default = value;
                HasDefault = true;
                return this;
            }

            public Option WithDescription(string description)
            {
                Description = description;
                return this;
            }
        }
    }

    public class ParserResult
    {
        internal List<string> Errors { get; } = new List<string>();

        public bool HasErrors => Errors.Count > 0;

        public string ErrorText => string.Join(Environment.NewLine, Errors);
    }
}
