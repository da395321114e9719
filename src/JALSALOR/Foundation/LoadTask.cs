/*
 * Base for an asynchronous load identified by a URL and run by TaskManager. Perform queues the
 * task, OnStart marks it Doing, and Update is polled while it runs. Subclasses call OnSuccess,
 * OnFailure or OnProgress to set State and notify listeners. Subscribers are deduplicated, and a
 * success or failure handler added after the task has already finished is invoked at once, so late
 * callers still get the result.
 */
using System;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class LoadTask : IDisposable
    {
        /// <summary>
        /// TaskManager.Perform orders its ready queue by this value, so higher values start
        /// earlier.
        /// </summary>
        public int priority;

        private UnityAction<LoadTask> _onSuccess;
        private UnityAction<LoadTask> _onFailure;
        private UnityAction<LoadTask> _onProgress;
        public string Url { get; protected set; }
        public LoadState State { get; protected set; }
        public float Progress { get; protected set; }
        public object Result { get; protected set; }

        public event UnityAction<LoadTask> onSuccess
        {
            add
            {
                if (value == null)
                    return;
                // Removing before adding keeps one copy of a handler however many times it is
                // subscribed.
                _onSuccess -= value;
                _onSuccess += value;
                // For an already successful task, progress listeners fire first and then only the
                // new handler, not the earlier ones.
                if (State != LoadState.Success) return;
                _onProgress?.Invoke(this);
                value.Invoke(this);
            }
            remove
            {
                if (value == null)
                    return;
                _onSuccess -= value;
            }
        }

        public event UnityAction<LoadTask> onFailure
        {
            add
            {
                if (value == null)
                    return;
                _onFailure -= value;
                _onFailure += value;
                if (State != LoadState.Failure) return;
                value.Invoke(this);
            }
            remove
            {
                if (value == null)
                    return;
                _onFailure -= value;
            }
        }

        public event UnityAction<LoadTask> onProgress
        {
            add
            {
                if (value == null)
                    return;
                _onProgress -= value;
                _onProgress += value;
            }
            remove
            {
                if (value == null)
                    return;
                _onProgress -= value;
            }
        }

        public T GetResult<T>() where T : class
        {
            return Result as T;
        }


        public virtual void Init(string url)
        {
            Url = url;
        }

        public virtual void Perform()
        {
            TaskManager.Instance.Perform(this);
        }

        public virtual void Cancel()
        {
            // Returns State to Unknown without notifying any listener.
            State = LoadState.Unknown;
        }

        public virtual void OnStart()
        {
            State = LoadState.Doing;
        }

        public virtual void Update()
        {
        }

        protected virtual void OnSuccess()
        {
            State = LoadState.Success;
            _onSuccess?.Invoke(this);
        }

        protected virtual void OnFailure()
        {
            State = LoadState.Failure;
            _onFailure?.Invoke(this);
        }

        protected virtual void OnProgress(float progress)
        {
            // Ignores decreases and steps under 0.001; e.g. from 0.5 a report of 0.5005 is
            // dropped, while 0.502 is stored and announced.
            if (progress - Progress < 0.001f)
                return;
            Progress = progress;
            _onProgress?.Invoke(this);
        }

        public virtual void Dispose()
        {
        }
    }
}
