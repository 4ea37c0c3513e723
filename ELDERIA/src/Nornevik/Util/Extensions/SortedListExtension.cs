/*
 * Inserts an item into a list that is already sorted ascending, keeping the order. Checks at the
 * end and the start skip the binary search for appends and prepends.
 */
using System;
using System.Collections.Generic;

namespace Nornevik.Util.Extensions
{
    public static class SortedListExtension
    {
        public static void AddSorted<T>(this List<T> items, T item) where T : IComparable<T>
        {
            if (items.Count == 0)
            {
                items.Add(item);
                return;
            }

            if (items[items.Count - 1].CompareTo(item) <= 0)
            {
                items.Add(item);
                return;
            }

            if (items[0].CompareTo(item) >= 0)
            {
                items.Insert(0, item);
                return;
            }

            int index = items.BinarySearch(item);
            // For example, inserting 4 into [1,3,5]: BinarySearch returns ~2, so the item goes in
            // at index 2, giving [1,3,4,5].
            if (index < 0)
                index = ~index;

            items.Insert(index, item);
        }
    }

}
