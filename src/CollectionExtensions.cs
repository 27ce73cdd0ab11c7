/*
 * Extension helpers for Collection<T>: bulk appending in enumeration order, and removal that does
 * nothing when the item is absent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalmeFen.Controls.Components
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> enumerable)
        {
            foreach (T item in enumerable)
                collection.Add(item);
        }

        public static void RemoveIfExists<T>(this Collection<T> collection, T item)
        {
            // Only the first equal occurrence is removed; later duplicates stay.
            int index = collection.IndexOf(item);
            if (index >= 0)
                collection.RemoveAt(index);
        }
    }
}
