// Stand-in for the Unity engine's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1;
                return false;
            }
        }

        public override void Reset() => _until = -1;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;
        internal bool done;

        public bool isDone => done;
        public virtual float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (done) value?.Invoke(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            if (done) return;
            done = true;
            progress = 1f;
            var c = _completed;
            _completed = null;
            try { c?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string methodName;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        private float _waitUntil;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            _stack.Push(routine);
            Stubs.Engine.coroutines.Add(this);
        }

        internal void Stop()
        {
            finished = true;
            _stack.Clear();
        }

        /// <summary>The phase in which this coroutine's current wait is checked.</summary>
        internal Stubs.Phase WaitPhase =>
            _wait is WaitForFixedUpdate ? Stubs.Phase.Fixed :
            _wait is WaitForEndOfFrame ? Stubs.Phase.EndOfFrame : Stubs.Phase.Update;

        internal bool Ready()
        {
            switch (_wait)
            {
                case null: return Time.frameCount > _waitFrame;
                case WaitForSeconds _: return Time.time >= _waitUntil;
                case Coroutine c: return c.finished;
                case AsyncOperation op: return op.isDone;
                case WaitForFixedUpdate _: return true;
                case WaitForEndOfFrame _: return true;
                default: return Time.frameCount > _waitFrame;
            }
        }

        internal void Advance()
        {
            while (!finished)
            {
                if (_stack.Count == 0)
                {
                    finished = true;
                    owner.coroutines.Remove(this);
                    return;
                }
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    owner.coroutines.Remove(this);
                    return;
                }
                if (finished) return;
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !ReferenceEquals(nested, top))
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = y is IEnumerator ? null : y;
                _waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) _waitUntil = Time.time + w.seconds;
                return;
            }
        }
    }
}
