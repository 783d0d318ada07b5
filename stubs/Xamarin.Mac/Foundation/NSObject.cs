// Stand-in for the macOS Foundation framework: NSObject and the binding attributes, with no Objective-C object behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
    public class NSObject : INativeObject, IDisposable
    {
        public NSObject()
        {
        }

        public NSObject(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; protected set; }

        public virtual string Description => ToString();

        public Class Class => new Class(GetType().Name);

        public void InvokeOnMainThread(Action action) => MainLoop.Send(action);

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();
        List<(string KeyPath, Action<NSObservedChange> Handler)> observers;

        public void SetValueForKey(NSObject value, NSString key) => values[key] = value;

        public IDisposable AddObserver(string keyPath, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
        {
            var entry = (keyPath, observer);
            (observers ??= new List<(string, Action<NSObservedChange>)>()).Add(entry);
            return new Observation(() => observers.Remove(entry));
        }

        internal void DidChangeValue(string keyPath, NSObject oldValue, NSObject newValue)
        {
            if (observers == null)
                return;
            foreach (var (key, handler) in observers.ToArray())
                if (key == keyPath)
                    handler(new NSObservedChange(oldValue, newValue));
        }

        public NSObject PerformSelector(Selector selector, NSObject arg) => Send(this, selector, arg) as NSObject;

        internal static object Send(object target, Selector selector, params object[] args)
        {
            var method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>().Any(e => e.Selector == selector?.Name));
            if (method == null)
                return null;
            var parameters = method.GetParameters();
            return method.Invoke(target, args.Take(parameters.Length).Concat(Enumerable.Repeat<object>(null, Math.Max(0, parameters.Length - args.Length))).ToArray());
        }

        sealed class Observation : IDisposable
        {
            readonly Action remove;

            public Observation(Action remove)
            {
                this.remove = remove;
            }

            public void Dispose() => remove();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute()
        {
        }

        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : ExportAttribute
    {
        public OutletAttribute()
        {
        }
    }
}
