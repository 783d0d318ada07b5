/*
 * Declares UI and scripting plumbing. It covers callbacks for messages, status text, errors, host
 * filtering and indexing, a Jint engine hook and sample batches. It also declares an event hub
 * interface, a rectangle struct and an on/off enum. IEventHub pairs each Add listener method with
 * a matching Remove for progress, message, error and status callbacks, and exposes a
 * CancellationTokenSource alongside StartAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Metrics;
using Archive;
using Jint;
using Seldevel.Model;

namespace Events
{
    /// <summary>
    /// When the caller omits delay it is default(TimeSpan), which equals TimeSpan.Zero.
    /// </summary>
    public delegate void DelayedActionHandler(Action action, TimeSpan delay = default(TimeSpan));

    public delegate void LogMessageHandler(string message);

    public delegate void StatusTextHandler(string status);

    public delegate void ObjectHandler(object value);

    public delegate bool HostFilterHandler(IHost host, string filter);

    public delegate void HostIndexHandler(IHost host, int index);

    public delegate void ScriptEngineHandler(Engine engine, ResourceLoader resourceLoader, OutputBuffer output);

    public delegate void ErrorHandler(string message, Exception exception);

    public interface IEventHub
    {
        int GetActiveCount();
        Task StartAsync();
        string GetLabel();
        void AddProgressListener(ProgressChangedHandler handler);
        void RemoveProgressListener(ProgressChangedHandler handler);
        void AddMessageListener(LogMessageHandler handler);
        void RemoveMessageListener(LogMessageHandler handler);
        void AddErrorListener(ErrorHandler handler);
        void RemoveErrorListener(ErrorHandler handler);
        void AddStatusListener(StatusTextHandler handler);
        void RemoveStatusListener(StatusTextHandler handler);
        CancellationTokenSource GetCancellationSource();
    }

    /// <summary>
    /// All four edges are doubles, so an unset Rectangle has every edge at 0.
    /// </summary>
    public struct Rectangle
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    public enum ToggleState
    {
        /// <summary>
        /// Disabled is 0 and therefore the default value.
        /// </summary>
        Disabled = 0,
        Enabled = 1
    }

    public delegate void SampleBatchHandler(int index, Dictionary<int, RouteHostEntry> entries, float value, bool isComplete);
}
