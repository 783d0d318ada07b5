using System;
using System.Collections.Generic;

namespace A
{
    public static class h
    {
        /// <summary>Does the action for each item.</summary>
        public static void A<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}
