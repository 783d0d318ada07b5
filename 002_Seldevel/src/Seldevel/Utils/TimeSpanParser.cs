using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seldevel.Utils
{
    /// <summary>
    /// Time spans as people write them: "2.5 seconds", "60 minutes", "1h 30m", "500ms", "0:10:00".
    /// </summary>
    public static class TimeSpanParser
    {
        static readonly Regex Part = new Regex(@"\G\s*(\d+(?:\.\d+)?)\s*([a-z]*)\s*,?", RegexOptions.IgnoreCase);

        static readonly Dictionary<string, TimeSpan> Units = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

        static readonly (string Name, TimeSpan Unit)[] DisplayUnits =
        {
            ("day", TimeSpan.FromDays(1)), ("hour", TimeSpan.FromHours(1)), ("minute", TimeSpan.FromMinutes(1)), ("second", TimeSpan.FromSeconds(1)),
        };

        static TimeSpanParser()
        {
            void Add(TimeSpan unit, params string[] names)
            {
                foreach (var name in names)
                    Units[name] = unit;
            }
            Add(TimeSpan.FromMilliseconds(1), "ms", "msec", "msecs", "millisecond", "milliseconds");
            Add(TimeSpan.FromSeconds(1), "", "s", "sec", "secs", "second", "seconds");
            Add(TimeSpan.FromMinutes(1), "m", "min", "mins", "minute", "minutes");
            Add(TimeSpan.FromHours(1), "h", "hr", "hrs", "hour", "hours");
            Add(TimeSpan.FromDays(1), "d", "day", "days");
            Add(TimeSpan.FromDays(7), "w", "wk", "wks", "week", "weeks");
        }

        /// <summary>
        /// The span the text gives (a number without a unit is seconds); TimeSpan.Zero when it gives none.
        /// </summary>
        public static TimeSpan TimeSpanFromString(string text)
        {
            text = text?.Trim() ?? string.Empty;
            if (text.Contains(':'))
                return TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var clock) ? clock : TimeSpan.Zero;
            var total = TimeSpan.Zero;
            int end = 0;
            foreach (Match part in Part.Matches(text))
            {
                if (!Units.TryGetValue(part.Groups[2].Value, out var unit))
                    return TimeSpan.Zero;
                total += TimeSpan.FromTicks((long)(double.Parse(part.Groups[1].Value, CultureInfo.InvariantCulture) * unit.Ticks));
                end = part.Index + part.Length;
            }
            return end == text.Length ? total : TimeSpan.Zero;
        }

        /// <summary>
        /// The span in the largest unit it is a whole number of ("90 minutes", "2 days"), else in seconds ("2.5 seconds").
        /// </summary>
        public static string TimeSpanToDisplay(TimeSpan span)
        {
            var (name, unit) = DisplayUnits.FirstOrDefault(u => span != TimeSpan.Zero && span.Ticks % u.Unit.Ticks == 0);
            if (name == null)
                (name, unit) = DisplayUnits.Last();
            double count = (double)span.Ticks / unit.Ticks;
            return count.ToString("0.###", CultureInfo.InvariantCulture) + " " + name + (count == 1 ? "" : "s");
        }
    }
}
