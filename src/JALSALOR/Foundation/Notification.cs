/*
 * Wraps one UnityAction delegate, taking zero to four parameters, so that handlers of different
 * signatures can be held through the common NotificationBase type. Each instance starts with the
 * delegate given to its constructor. Add and Remove combine further handlers into it or detach
 * them, and Invoke calls the whole chain. When no handler is left the field is null, and Invoke
 * then does nothing.
 */
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    /// <summary>
    /// One handler signature under a NotificationCenter key. Handlers run in the order they were
    /// added; adding the same handler twice runs it twice, and Remove takes one of them out.
    /// </summary>
    public abstract class NotificationBase
    {
    }

    public class Notification : NotificationBase
    {
        private UnityAction _action;
        /// <summary>
        /// The constructor's delegate becomes the first handler; passing null starts an empty chain
        /// that Add can still extend.
        /// </summary>
        public Notification(UnityAction action) { _action = action; }
        public void Add(UnityAction action) { _action += action; }
        /// <summary>
        /// Removing a handler that is not in the chain leaves it unchanged, and removing the last
        /// one sets the field to null.
        /// </summary>
        public void Remove(UnityAction action) { _action -= action; }
        /// <summary>
        /// If one handler throws, the handlers after it in the chain do not run.
        /// </summary>
        public void Invoke() { _action?.Invoke(); }
    }

    public class Notification<T0> : NotificationBase
    {
        private UnityAction<T0> _action;
        public Notification(UnityAction<T0> action) { _action = action; }
        public void Add(UnityAction<T0> action) { _action += action; }
        public void Remove(UnityAction<T0> action) { _action -= action; }
        public void Invoke(T0 t0) { _action?.Invoke(t0); }
    }

    public class Notification<T0, T1> : NotificationBase
    {
        private UnityAction<T0, T1> _action;
        public Notification(UnityAction<T0, T1> action) { _action = action; }
        public void Add(UnityAction<T0, T1> action) { _action += action; }
        public void Remove(UnityAction<T0, T1> action) { _action -= action; }
        public void Invoke(T0 t0, T1 t1) { _action?.Invoke(t0, t1); }
    }

    public class Notification<T0, T1, T2> : NotificationBase
    {
        private UnityAction<T0, T1, T2> _action;
        public Notification(UnityAction<T0, T1, T2> action) { _action = action; }
        public void Add(UnityAction<T0, T1, T2> action) { _action += action; }
        public void Remove(UnityAction<T0, T1, T2> action) { _action -= action; }
        public void Invoke(T0 t0, T1 t1, T2 t2) { _action?.Invoke(t0, t1, t2); }
    }

    public class Notification<T0, T1, T2, T3> : NotificationBase
    {
        private UnityAction<T0, T1, T2, T3> _action;
        public Notification(UnityAction<T0, T1, T2, T3> action) { _action = action; }
        public void Add(UnityAction<T0, T1, T2, T3> action) { _action += action; }
        public void Remove(UnityAction<T0, T1, T2, T3> action) { _action -= action; }
        public void Invoke(T0 t0, T1 t1, T2 t2, T3 t3) { _action?.Invoke(t0, t1, t2, t3); }
    }
}
