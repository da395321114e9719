/*
 * Caches load tasks of type T by URL in a list ordered by most recent request, so repeat requests
 * share one task and its result. New tasks are queued in TaskManager, and their own success hook
 * keeps a count of successes. Once that count exceeds the cache size plus 50, ClearMemory keeps
 * the first cacheCout successful tasks and cancels, disposes and releases everything after them.
 * Failed tasks drop out of the list, so the next request for that URL starts over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class Loader<T> where T : LoadTask, new()
    {
        /// <summary>
        /// Number of successful tasks that survive a trim.
        /// </summary>
        private readonly int _taskCacheSize;
        /// <summary>
        /// Count of successes allowed before a trim, e.g. 60 for a cache of 10.
        /// </summary>
        private readonly int _taskSizeMax;
        private int _currentTaskCount;

        private LinkedList<LoadTask> _tasks = new LinkedList<LoadTask>();

        public Loader(int cacheCout)
        {
            _taskCacheSize = cacheCout;
            _taskSizeMax = cacheCout + 50;
        }

        private void ClearMemory()
        {
            var successUsedCount = 0;
            var taskIndex = 0;

            var taskNode = _tasks.First;
            while (taskNode != null)
            {
                if (taskNode.Value.State == LoadState.Success)
                {
                    var temp = successUsedCount + 1;
                    // E.g. with a cache of 2 over [Success, Doing, Success, Success, Doing], the
                    // third success sits at index 3, so indices 3 and 4 are both removed even
                    // though index 4 is still loading.
                    if (temp > _taskCacheSize)
                    {
                        while (_tasks.Count > taskIndex)
                        {
                            var value = _tasks.Last.Value;
                            _tasks.RemoveLast();
                            Clear(value);
                        }

                        break;
                    }

                    successUsedCount = temp;
                }

                taskNode = taskNode.Next;
                taskIndex++;
            }

            // The count restarts from the successes kept; with a full cache of 10 and a limit of
            // 60, the next trim comes after another 51 successes.
            _currentTaskCount = successUsedCount;
            // Lets Unity free assets, such as textures, no longer referenced once the removed
            // tasks were disposed.
            Resources.UnloadUnusedAssets();
        }

        private void LoadSuccess(LoadTask task)
        {
            _currentTaskCount++;
            if (_currentTaskCount <= _taskSizeMax)
                return;

            ClearMemory();
        }

        private void LoadFailure(LoadTask task)
        {
            // Removing the failed task means a later Load for the same URL creates a fresh task
            // instead of reusing the failure.
            _tasks.Remove(task);
        }

        public bool TryGetTask(string url, out T task)
        {
            if (string.IsNullOrEmpty(url) == false)
                foreach (LoadTask t in _tasks)
                    if (t.Url == url)
                    {
                        task = t as T;
                        return true;
                    }

            task = null;
            return false;
        }

        public LoadTask Load(string url, UnityAction<LoadTask> success, UnityAction<LoadTask> failure = null)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            if (TryGetTask(url, out var task))
            {
                // Moving the task to the front marks it most recently used, which shields it from
                // the next trim.
                _tasks.Remove(task);
                _tasks.AddFirst(task);
                // If this task already succeeded or failed, the event add accessors call the new
                // handlers immediately.
                task.onSuccess += success;
                task.onFailure += failure;
            }
            else
            {
                task = new T();
                task.Init(url);
                // The cache hooks are attached before the caller's handlers, so counting and
                // removal happen before callers are notified.
                task.onSuccess += LoadSuccess;
                task.onFailure += LoadFailure;
                task.onSuccess += success;
                task.onFailure += failure;
                // Perform may start the task synchronously through TaskManager.Progress before the
                // task is added to the list.
                task.Perform();
                _tasks.AddFirst(task);
            }

            return task;
        }

        public void Cancel(string url, UnityAction<LoadTask> success, UnityAction<LoadTask> failure = null)
        {
            if (string.IsNullOrEmpty(url))
                return;

            foreach (LoadTask task in _tasks)
                if (task.Url == url)
                {
                    // Detaches the handlers from the first task with that URL only; the task
                    // itself keeps loading and stays cached.
                    task.onSuccess -= success;
                    task.onFailure -= failure;
                    return;
                }
        }

        public void ClearAll()
        {
            while (_tasks.Count > 0)
            {
                LoadTask task = _tasks.Last.Value;
                _tasks.RemoveLast();
                Clear(task);
            }

            _tasks.Clear();
            _currentTaskCount = 0;
        }

        private void Clear(LoadTask task)
        {
            if (task == null)
                return;
            // Cancel and Dispose stop and free the task's own resources, and ReleaseTask takes it
            // out of TaskManager's lists so it is no longer polled.
            task.Cancel();
            task.Dispose();
            _tasks.Remove(task);
            TaskManager.Instance.ReleaseTask(task);
        }
    }
}
