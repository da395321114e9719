/*
 * Provides null-safe non-empty checks for lists and dictionaries, and a random pick from a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class ICollectionExtensions
    {
        public static bool IsAble<T>(this IList<T> self)
        {
            return self != null && self.Count > 0;
        }

        public static bool IsAble<TKey, TValue>(this IDictionary<TKey, TValue> self)
        {
            return self != null && self.Count > 0;
        }

        public static T GetRandom<T>(this IList<T> self)
        {
            if (!self.IsAble())
            {
                return default;
            }

            // Integer Random.Range excludes its maximum, so the index falls in 0..Count-1; a null
            // or empty list returns default instead.
            return self[Random.Range(0, self.Count)];
        }
    }
}
