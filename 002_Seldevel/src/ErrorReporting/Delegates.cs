/*
 * Delegate types for callbacks on exceptions, text, key-value pairs, formatted log lines, per-host
 * float and long values, summary changes and entry ranges.
 */
using AlertClient;
using Events;
using IcmpSockets;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace ErrorReporting
{
    public delegate void ExceptionHandler(ExceptionBundle bundle);

    public delegate void TextHandler(string text);

    /// <summary>
    /// ValueFormatter is the one delegate here that returns a value: a string built from a column
    /// display state and a route host entry.
    /// </summary>
    public delegate string ValueFormatter(Seldevel.ViewModel.ColumnDisplayState column, RouteHostEntry entry);

    public delegate void HopValueHandler(NetworkHost host, float value);

    public delegate void KeyValueHandler(string key, string value);

    /// <summary>
    /// params gathers the values after the format string into one object array, which may be empty.
    /// </summary>
    public delegate void LogFormatHandler(string format, params object[] args);

    public delegate void LongValueHandler(NetworkHost host, long value);

    public delegate void SummaryChangedHandler(ISummaryChangedEventArgs args);

    public delegate void RangeHandler(CachedEntry entry, long start, long end);
}
