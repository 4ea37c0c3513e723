using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELDERIA
{
    public static class Extensions
    {
        public static ReadOnlyCollection<T> ToReadOnly<T>(this IEnumerable<T> items)
        {
            return new ReadOnlyCollection<T>(items.ToList());
        }

        /// <summary>
        /// Each item converted by selector; a null source gives an empty collection.
        /// </summary>
        public static ReadOnlyCollection<TResult> ToReadOnlyOrEmpty<TSource, TResult>(this IEnumerable<TSource> items, Func<TSource, TResult> selector)
        {
            return items == null ? ReadOnlyCollection<TResult>.Empty : items.Select(selector).ToReadOnly();
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// Ordinal equality in which null and the empty string count as the same.
        /// </summary>
        public static bool EqualsOrEmpty(this string value, string other)
        {
            return string.Equals(value ?? string.Empty, other ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// The item at index, or defaultValue when the sequence is shorter.
        /// </summary>
        public static T ElementAtOrDefault<T>(this IEnumerable<T> items, int index, T defaultValue)
        {
            return index >= 0 && index < items.Count() ? items.ElementAt(index) : defaultValue;
        }

        /// <summary>
        /// A fraction as whole percent, truncated toward zero: 0.129 gives 12.
        /// </summary>
        public static int ToPercentage(this double fraction)
        {
            return (int)(fraction * 100d);
        }
    }
}
