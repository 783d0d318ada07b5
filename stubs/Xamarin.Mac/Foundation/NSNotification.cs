// Stand-in for the macOS Foundation framework: notifications, delivered in process and in order of posting.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        internal NSNotification(NSString name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public string Name { get; }

        public NSObject Object { get; }
    }

    public class NSNotificationCenter : NSObject
    {
        class Observer : NSObject
        {
            public NSString Name;
            public NSObject From;
            public Action<NSNotification> Handler;
        }

        readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public NSObject AddObserver(NSString name, Action<NSNotification> notify, NSObject fromObject = null)
        {
            var observer = new Observer { Name = name, From = fromObject, Handler = notify };
            lock (observers)
                observers.Add(observer);
            return observer;
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (observers)
                observers.Remove(observer as Observer);
        }

        internal void Post(NSString name, NSObject obj)
        {
            List<Observer> matching;
            lock (observers)
                matching = observers.FindAll(o => o.Name.Equals(name) && (o.From == null || o.From == obj));
            var notification = new NSNotification(name, obj);
            foreach (var observer in matching)
                observer.Handler(notification);
        }
    }

    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();

        public static NSNotificationCenter GetDefaultCenter() => defaultCenter;
    }

    public class NSObservedChange
    {
        internal NSObservedChange(NSObject oldValue, NSObject newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public NSObject OldValue { get; }

        public NSObject NewValue { get; }
    }
}
