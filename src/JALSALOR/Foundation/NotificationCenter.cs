/*
 * Routes string-keyed broadcasts to listeners, with overloads for zero to four typed arguments
 * that all share one dictionary. Each key maps to a list holding at most one Notification per
 * listener signature, so one key can carry listeners of different argument types side by side.
 * Register hands an action to the matching entry or appends a new one, Unregister removes it from
 * the first matching entry, and Push invokes every entry whose exact type matches the call. Null
 * or empty keys, null actions and unknown keys are ignored without any error.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class NotificationCenter
    {
        /// <summary>
        /// Maps each key to the entries registered under it; the capacity of 30 only presizes the
        /// table and does not limit the number of keys. Keys and their lists stay in place after
        /// their actions are unregistered, and only UnregisterAll drops them.
        /// </summary>
        private readonly Dictionary<string, List<NotificationBase>> _notifications = new Dictionary<string, List<NotificationBase>>(30);

        private static NotificationCenter _default;
        /// <summary>
        /// Shared instance, created on the first read and reused afterwards; the constructor is
        /// still public, so other instances can be made with new and keep their own dictionaries.
        /// </summary>
        public static NotificationCenter Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new NotificationCenter();
                }

                return _default;
            }
        }

        /// <summary>
        /// Drops every key together with all of its listeners, for every argument count at once.
        /// </summary>
        public void UnregisterAll()
        {
            _notifications.Clear();
        }
        
        /// <summary>
        /// 注册监听，换一种方式实现广播通通呢
        /// </summary>
        /// <param name="key"></param>
        /// <param name="action"></param>
        public void Register(string key, UnityAction action)
        {
            // A null or empty key, or a null action, returns without changing anything.
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            // TryGetValue leaves results null when the key is absent, and the null checks below
            // rely on that instead of on its return value.
            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    // Only an entry whose type is exactly Notification takes the action; typed
                    // entries under the same key fail the cast and are skipped.
                    var item = results[i] as Notification;

                    if (item != null)
                    {
                        item.Add(action);
                        // Returning here keeps a single parameterless entry per key, so repeated
                        // registrations are handed to that one entry rather than growing the list.
                        return;
                    }
                }
            }

            // No matching entry was found: a first registration for a new key creates the list,
            // while a key that already holds other signatures gains one more element.
            var notification = new Notification(action);
            if (results == null)
            {
                _notifications[key] = new List<NotificationBase> { notification };
            }
            else
            {
                results.Add(notification);
            }

        }

        /// <summary>
        /// 取消注册监听
        /// </summary>
        /// <param name="key"></param>
        /// <param name="action"></param>
        public void Unregister(string key, UnityAction action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification;
                    if (item != null)
                    {
                        // Only the first matching entry is asked to remove the action, and that
                        // entry and its key stay in place afterwards.
                        item.Remove(action);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 推送
        /// </summary>
        /// <param name="key"></param>
        public void Push(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);

            if (results == null)
            {
                return;
            }


            for (int i = 0; i < results.Count; i++)
            {
                // Every entry under the key is visited; only the parameterless one is invoked, and
                // entries created by the typed overloads are passed over.
                var item = results[i] as Notification;
                item?.Invoke();
            }
        }

        #region 1个参数的推送

        /// <summary>
        /// The generic overloads repeat the same steps, but the entry type is built from the exact
        /// type arguments, so Register&lt;int&gt; and Register&lt;float&gt; on one key create two
        /// separate entries.
        /// </summary>
        public void Register<T0>(string key, UnityAction<T0> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    // The as cast on a generic class applies no variance, so an entry for
                    // UnityAction<object> is not found by a lookup for string.
                    var item = results[i] as Notification<T0>;
                    if (item != null)
                    {
                        item.Add(action);
                        return;
                    }
                }
            }

            var notification = new Notification<T0>(action);
            if (results == null)
            {
                _notifications[key] = new List<NotificationBase> { notification };
            }
            else
            {
                results.Add(notification);
            }

        }

        /// <summary>
        /// Removal is attempted only in the entry matching T0 exactly; an action registered under a
        /// different type argument is left untouched.
        /// </summary>
        public void Unregister<T0>(string key, UnityAction<T0> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0>;
                    if (item != null)
                    {
                        item.Remove(action);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// T0 is usually inferred from t0, so Push(key, 5) reaches listeners registered as
        /// UnityAction&lt;int&gt;; a listener registered with float gets nothing unless the call
        /// names the type, as in Push&lt;float&gt;(key, 5).
        /// </summary>
        public void Push<T0>(string key, T0 t0)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);

            if (results == null)
            {
                return;
            }


            for (int i = 0; i < results.Count; i++)
            {
                // Entries of other signatures under the same key yield null from the cast and are
                // skipped by the null-conditional call.
                var item = results[i] as Notification<T0>;
                item?.Invoke(t0);
            }
        }
        #endregion

        #region 2个参数的推送
        /// <summary>
        /// The order of T0 and T1 is part of the match, so listeners of (int, string) and of
        /// (string, int) sit in different entries under one key.
        /// </summary>
        public void Register<T0,T1>(string key, UnityAction<T0,T1> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1>;
                    if (item != null)
                    {
                        item.Add(action);
                        return;
                    }
                }
            }

            var notification = new Notification<T0,T1>(action);
            if (results == null)
            {
                _notifications[key] = new List<NotificationBase> { notification };
            }
            else
            {
                results.Add(notification);
            }

        }

        public void Unregister<T0,T1>(string key, UnityAction<T0,T1> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1>;
                    if (item != null)
                    {
                        item.Remove(action);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The parameters are named t1 and t2 here but map to T0 and T1, in that order.
        /// </summary>
        public void Push<T0,T1>(string key, T0 t1, T1 t2)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);

            if (results == null)
            {
                return;
            }


            for (int i = 0; i < results.Count; i++)
            {
                var item = results[i] as Notification<T0,T1>;
                item?.Invoke(t1,t2);
            }
        }
        #endregion

        #region 3个参数的推送
        /// <summary>
        /// As with the other arities, a found match ends the search and only a miss appends, which
        /// keeps one entry per exact type triple under a key.
        /// </summary>
        public void Register<T0,T1,T2>(string key, UnityAction<T0,T1,T2> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1,T2>;
                    if (item != null)
                    {
                        item.Add(action);
                        return;
                    }
                }
            }

            var notification = new Notification<T0,T1,T2>(action);
            if (results == null)
            {
                _notifications[key] = new List<NotificationBase> { notification };
            }
            else
            {
                results.Add(notification);
            }

        }

        /// <summary>
        /// An unknown key, or a key with no entry of this signature, makes this call a no-op.
        /// </summary>
        public void Unregister<T0,T1,T2>(string key, UnityAction<T0,T1,T2> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1,T2>;
                    if (item != null)
                    {
                        item.Remove(action);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Since there is one entry per exact type triple, this call reaches at most that entry,
        /// however many other signatures share the key.
        /// </summary>
        public void Push<T0,T1,T2>(string key, T0 t0, T1 t1, T2 t2)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);

            if (results == null)
            {
                return;
            }


            for (int i = 0; i < results.Count; i++)
            {
                var item = results[i] as Notification<T0,T1,T2>;
                item?.Invoke(t0,t1,t2);
            }
        }
        #endregion

        #region 4个参数的推送
        /// <summary>
        /// Four arguments is the largest overload; there is no Register or Push for more
        /// parameters.
        /// </summary>
        public void Register<T0,T1,T2,T3>(string key, UnityAction<T0,T1,T2,T3> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1,T2,T3>;
                    if (item != null)
                    {
                        item.Add(action);
                        return;
                    }
                }
            }

            var notification = new Notification<T0,T1,T2,T3>(action);
            if (results == null)
            {
                _notifications[key] = new List<NotificationBase> { notification };
            }
            else
            {
                results.Add(notification);
            }

        }

        public void Unregister<T0,T1,T2,T3>(string key, UnityAction<T0,T1,T2,T3> action)
        {
            if (string.IsNullOrEmpty(key) || action == null)
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as Notification<T0,T1,T2,T3>;
                    if (item != null)
                    {
                        item.Remove(action);
                        return;
                    }
                }
            }
        }

        public void Push<T0,T1,T2,T3>(string key, T0 t0, T1 t1, T2 t2, T3 t3)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            _notifications.TryGetValue(key, out var results);

            if (results == null)
            {
                return;
            }


            for (int i = 0; i < results.Count; i++)
            {
                var item = results[i] as Notification<T0,T1,T2,T3>;
                item?.Invoke(t0,t1,t2,t3);
            }
        }
        #endregion
    }
}
