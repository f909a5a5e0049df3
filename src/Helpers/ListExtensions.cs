using System;
using System.Collections.Generic;

namespace Galbetro.Helpers
{
    /// <summary>
    /// Allocation-free list helpers (plain loops instead of LINQ); random picks use
    /// UnityEngine.Random, so a seeded game repeats.
    /// </summary>
    public static class ListExtensions
    {
        public static bool QContains<T>(this IList<T> list, T item)
        {
            return list.QIndexOf(item) >= 0;
        }

        public static int QIndexOf<T>(this IList<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Removes the first entry equal to item; false when there is none.
        /// </summary>
        public static bool QRemove<T>(this IList<T> list, T item)
        {
            var index = list.QIndexOf(item);
            if (index < 0) return false;
            list.RemoveAt(index);
            return true;
        }

        public static T QFind<T>(this IList<T> list, Predicate<T> match)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (match(list[i])) return list[i];
            }
            return default(T);
        }

        public static int QCount<T>(this IList<T> list, Predicate<T> match)
        {
            var count = 0;
            for (var i = 0; i < list.Count; i++)
            {
                if (match(list[i])) count++;
            }
            return count;
        }

        public static T QFirst<T>(this IList<T> list)
        {
            return list[0];
        }

        public static T QLast<T>(this IList<T> list)
        {
            return list[list.Count - 1];
        }

        /// <summary>
        /// Shuffles the whole list in place, every order equally likely.
        /// </summary>
        public static void DeckShuffle<T>(this IList<T> list)
        {
            list.Shuffle(0);
        }

        /// <summary>
        /// Shuffles the entries from index start to the end in place; those before stay.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, int start)
        {
            for (var i = list.Count - 1; i > start; i--)
            {
                var j = UnityEngine.Random.Range(start, i + 1);
                var temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        public static T Random<T>(this IList<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
