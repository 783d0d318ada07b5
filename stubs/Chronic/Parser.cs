// Stand-in for Chronic (not served): parses a time as people write it, relative to now (local time): "now",
// "10 minutes ago", "in 2 hours", "today"/"yesterday"/"tomorrow" with or without a time of day ("yesterday 3pm",
// "today at 15:30"), a time of day alone ("3:15 pm", "noon"), or a date and time in the current culture's format.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Chronic
{
    public class Span
    {
        public Span(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime? Start { get; private set; }

        public DateTime? End { get; private set; }
    }

    public class Parser
    {
        static readonly Regex Relative = new Regex(@"^(?:in\s+)?(\d+|an?|one)\s+(second|sec|minute|min|hour|hr|day|week|month|year)s?(\s+(?:ago|before\s+now)|\s+(?:from\s+now|later))?$");
        static readonly Regex DayAndTime = new Regex(@"^(today|yesterday|tomorrow)?(?:\s*(?:at\s+)?(noon|midnight|(\d{1,2})(?::(\d{2}))?(?::(\d{2}))?\s*(am|pm)?))?$");

        public Span Parse(string phrase)
        {
            string text = Regex.Replace((phrase ?? string.Empty).Trim().ToLowerInvariant(), @"\s+", " ");
            DateTime now = DateTime.Now;
            if (text == "now")
                return new Span(now, now.AddSeconds(1));
            Match relative = Relative.Match(text);
            if (relative.Success && (text.StartsWith("in ") != relative.Groups[3].Success))
            {
                int count = char.IsDigit(relative.Groups[1].Value[0]) ? int.Parse(relative.Groups[1].Value) : 1;
                if (relative.Groups[3].Value.Contains("ago") || relative.Groups[3].Value.Contains("before"))
                    count = -count;
                DateTime time = Add(now, relative.Groups[2].Value, count);
                return new Span(time, time.AddSeconds(1));
            }
            Match day = DayAndTime.Match(text);
            if (text.Length > 0 && day.Success && (day.Groups[1].Success || day.Groups[2].Success))
            {
                DateTime date = now.Date.AddDays(day.Groups[1].Value == "yesterday" ? -1 : day.Groups[1].Value == "tomorrow" ? 1 : 0);
                if (!day.Groups[2].Success)
                    return new Span(date, date.AddDays(1));
                int hour = day.Groups[2].Value == "noon" ? 12 : day.Groups[2].Value == "midnight" ? 0 : int.Parse(day.Groups[3].Value);
                int minute = day.Groups[4].Success ? int.Parse(day.Groups[4].Value) : 0;
                int second = day.Groups[5].Success ? int.Parse(day.Groups[5].Value) : 0;
                if (day.Groups[6].Value == "pm" && hour < 12)
                    hour += 12;
                else if (day.Groups[6].Value == "am" && hour == 12)
                    hour = 0;
                if (hour > 23 || minute > 59 || second > 59 || (!day.Groups[4].Success && !day.Groups[6].Success && day.Groups[3].Success && !day.Groups[1].Success))
                    return null;
                DateTime time = date.AddHours(hour).AddMinutes(minute).AddSeconds(second);
                return new Span(time, time.AddSeconds(1));
            }
            if (DateTime.TryParse(phrase, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime parsed))
                return new Span(parsed, parsed.AddSeconds(1));
            return null;
        }

        static DateTime Add(DateTime time, string unit, int count)
        {
            switch (unit)
            {
                case "second": case "sec": return time.AddSeconds(count);
                case "minute": case "min": return time.AddMinutes(count);
                case "hour": case "hr": return time.AddHours(count);
                case "day": return time.AddDays(count);
                case "week": return time.AddDays(7 * count);
                case "month": return time.AddMonths(count);
                default: return time.AddYears(count);
            }
        }
    }
}
