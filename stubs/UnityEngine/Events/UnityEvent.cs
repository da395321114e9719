// Stand-in for the Unity engine's UnityEvent and UnityAction types: runtime listeners invoked in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _calls;

        internal List<Delegate> Calls => _calls ??= new List<Delegate>();

        protected void AddCall(Delegate d)
        {
            if (d != null) Calls.Add(d);
        }

        protected void RemoveCall(Delegate d)
        {
            // Only the first equal delegate is removed, so a listener added twice is still called
            // once. Unity's RemoveListener removes every matching call.
            int i = Calls.FindIndex(c => Equals(c, d));
            if (i >= 0) Calls.RemoveAt(i);
        }

        public void RemoveAllListeners() => Calls.Clear();

        /// <summary>
        /// This is always 0 because there are no Inspector-set listeners here. Unity counts those
        /// persistent calls.
        /// </summary>
        public int GetPersistentEventCount() => 0;

        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
