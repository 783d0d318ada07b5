// Stand-in for the macOS Foundation framework: collections, numbers and sort descriptors over .NET collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Foundation
{
    public class NSArray : NSObject
    {
        readonly List<NSObject> items;

        public NSArray(IEnumerable<NSObject> items)
        {
            this.items = new List<NSObject>(items);
        }

        public nuint Count => (nuint)items.Count;

        public T GetItem<T>(nuint index) where T : NSObject => (T)items[(int)index];
    }

    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        protected readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public nuint Count => (nuint)items.Count;

        public NSObject this[NSString key]
        {
            get => items.TryGetValue(key, out var value) ? value : null;
            set => items[key] = value;
        }

        public NSObject this[string key] => this[new NSString(key)];

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableDictionary : NSDictionary
    {
        public void Add(NSObject key, NSObject value) => items[key] = value;
    }

    public class NSNumber : NSObject
    {
        readonly double value;

        public NSNumber(double value)
        {
            this.value = value;
        }

        public NSNumber(bool value) : this(value ? 1 : 0)
        {
        }

        public static NSNumber FromInt32(int value) => new NSNumber(value);

        public bool BoolValue => value != 0;

        public override bool Equals(object obj) => obj is NSNumber other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        readonly SortedSet<nuint> indexes = new SortedSet<nuint>();

        public NSIndexSet()
        {
        }

        public NSIndexSet(nint index)
        {
            indexes.Add((nuint)(long)index);
        }

        internal NSIndexSet(IEnumerable<nuint> indexes)
        {
            this.indexes.UnionWith(indexes);
        }

        public nuint Count => (nuint)indexes.Count;

        public bool Contains(nuint index) => indexes.Contains(index);

        public IEnumerator<nuint> GetEnumerator() => indexes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public string Key { get; }

        public bool Ascending { get; }
    }
}
