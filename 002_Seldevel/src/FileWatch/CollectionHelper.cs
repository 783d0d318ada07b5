using System;
using System.Collections.Generic;

namespace FileWatch
{
    public static class CollectionHelper
    {
        /// <summary>
        /// A new array: the items, then <paramref name="item"/>.
        /// </summary>
        public static T[] Append<T>(T[] items, T item)
        {
            var result = new T[items.Length + 1];
            items.CopyTo(result, 0);
            result[result.Length - 1] = item;
            return result;
        }

        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
