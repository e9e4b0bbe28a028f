// Stand-in for the FluentCommandLineParser package (namespace Fclp), which no package registry here
// serves. It holds only the members that Program.Main and Program.ParseCommandArgs call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fclp
{
    public interface ICommandLineParserResult
    {
        bool HasErrors { get; }
        string ErrorText { get; }
    }

    /// <summary>
    /// Binds "/x value" (also "-x", "--x") switches onto the properties of T.
    /// </summary>
    public class FluentCommandLineParser<T> where T : new()
    {
        private readonly List<CommandLineOption> _options = new List<CommandLineOption>();

        public T Object { get; } = new T();

        public CommandLineOption Setup<TProperty>(Expression<Func<T, TProperty>> property)
        {
            var option = new CommandLineOption((PropertyInfo)((MemberExpression)property.Body).Member);
            _options.Add(option);
            return option;
        }

        public ICommandLineParserResult Parse(string[] args)
        {
            var errors = new List<string>();
            var given = new HashSet<CommandLineOption>();
            for (var i = 0; i < args.Length; i++)
            {
                var name = args[i].TrimStart('/', '-');
                var option = name.Length == args[i].Length ? null
                    : _options.FirstOrDefault(o => o.ShortName == name || o.LongName == name);
                if (option == null)
                {
                    // An unknown switch is an error here and makes HasErrors true. Fclp itself
                    // reports such a switch as an additional option without failing the parse.
                    errors.Add("Unknown option: " + args[i]);
                    continue;
                }
                var value = i + 1 < args.Length ? args[++i] : null;
                // The raw string is stored without conversion, so only string properties can be
                // set. Fclp converts the value to the property's type.
                option.Property.SetValue(Object, value);
                given.Add(option);
            }
            foreach (var option in _options.Where(o => o.IsRequired && !given.Contains(o)))
            {
                errors.Add("Option '" + (option.ShortName ?? option.LongName) + "' (" + option.LongName + ") is required.");
            }
            return new CommandLineParserResult(string.Join(Environment.NewLine, errors));
        }

        private class CommandLineParserResult : ICommandLineParserResult
        {
            public CommandLineParserResult(string errorText)
            {
                ErrorText = errorText;
            }

            public bool HasErrors => ErrorText.Length > 0;
            public string ErrorText { get; }
        }
    }

    public class CommandLineOption
    {
        public CommandLineOption(PropertyInfo property)
        {
            Property = property;
        }

        public PropertyInfo Property { get; }
        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public bool IsRequired { get; private set; }

        public CommandLineOption As(char shortName, string longName)
        {
            ShortName = shortName.ToString();
            return As(longName);
        }

        public CommandLineOption As(string longName)
        {
            LongName = longName;
            return this;
        }

        public CommandLineOption Required()
        {
            IsRequired = true;
            return this;
        }
    }
}
