/*
 * Provides null-tolerant helpers for dictionaries and collections: a lookup that yields the
 * default value for a missing key, empty checks that treat null as empty, and bulk add into any
 * ICollection. It also gives component-wise averages of Vector3, double3 and double2 collections.
 * Each average divides every item by the count before summing, and returns zero for an empty
 * collection because the loop never divides.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace JALSALOR.Foundation
{
    /// <summary>
    /// 扩展方法集 - 集合
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        ///     如果 Dictionary 包括 key，返回 key 的 value；如果不包含 key，返回空。
        /// </summary>
        /// <param name="dict">字典</param>
        /// <param name="key">键</param>
        /// <typeparam name="TKey">键类型</typeparam>
        /// <typeparam name="TValue">值类型</typeparam>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
        {
            // ContainsKey guards the indexer, which would throw on a missing key; a missing key
            // yields default, e.g. 0 for int values or null for classes.
            if (dict.ContainsKey(key)) return dict[key];

            return default;
        }

        /// <summary>
        ///     判断集合是否为空
        /// </summary>
        /// <param name="collection">集合</param>
        /// <typeparam name="T">集合元素类型</typeparam>
        /// <returns>是否为空</returns>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            // Null counts as empty, so callers can skip a separate null check.
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        ///     判断字典是否为空
        /// </summary>
        /// <param name="dict">集合</param>
        /// <typeparam name="TKey">键</typeparam>
        /// <typeparam name="TValue">值</typeparam>
        /// <returns>是否为空</returns>
        public static bool IsNullOrEmpty<TKey, TValue>(this Dictionary<TKey, TValue> dict)
        {
            return dict == null || dict.Count == 0;
        }

        /// <summary>
        ///     添加多个元素
        /// </summary>
        /// <param name="target">目标集合</param>
        /// <param name="source">源集合</param>
        /// <typeparam name="T">集合元素类型</typeparam>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Items are added one at a time through ICollection.Add, so a HashSet target drops
            // duplicates while a List keeps them.
            foreach (var item in source) target.Add(item);
        }

        
        public static Vector3 Average(this ICollection<Vector3> collection)
        {
            var count = collection.Count;
            Vector3 v = Vector3.zero;
            foreach (var item in collection)
            {
                // Each item is divided before it is added rather than once at the end; e.g.
                // (2,0,0) and (4,0,0) give 1 + 2 = (3,0,0).
                v +=  item / count;
            }
            return v;
        }
        public static double3 Average(this ICollection<double3> collection)
        {
            var count = collection.Count;
            double3 v = double3.zero;
            foreach (var item in collection)
            {
                v +=  item / count;
            }
            return v;
        }
        public static double2 Average(this ICollection<double2> collection)
        {
            var count = collection.Count;
            double2 v = double2.zero;
            foreach (var item in collection)
            {
                v +=  item / count;
            }
            return v;
        }
    }
}
