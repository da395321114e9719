/*
 * Schedules LoadTasks. Perform inserts a task into a ready queue ordered by priority. Progress
 * runs on each Perform and every FixedUpdate: it polls running tasks and promotes at most one
 * ready task per call while fewer than maxParallelQuantity are running. A task leaves the running
 * list once its State compares greater than Doing. The single instance is created on demand and
 * kept across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALSALOR.Foundation
{
    public class TaskManager : MonoBehaviour
    {
        public int maxParallelQuantity = 100;
        private static TaskManager _instance;
        private LinkedList<LoadTask> _doingTasks = new LinkedList<LoadTask>();

        private LinkedList<LoadTask> _readyTasks = new LinkedList<LoadTask>();

        public int CurrParallelQuantity => _doingTasks.Count;

        public static TaskManager Instance
        {
            get
            {
                // The instance is created lazily on a new GameObject; a TaskManager placed in a
                // scene is not picked up by this getter.
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    _instance = go.AddComponent<TaskManager>();
                    go.name = "TaskManager";
                    DontDestroyOnLoad(go);
                }

                return _instance;
            }
        }

        public void Perform(LoadTask task)
        {
            var taskNode = _readyTasks.First;
            while (taskNode != null)
            {
                // The task is inserted before the first task of strictly lower priority, so equal
                // priorities stay first-come first-served; e.g. queue [5, 3, 3] gets a new 4
                // before the first 3 and a new 3 at the end.
                if (task.priority > taskNode.Value.priority)
                {
                    _readyTasks.AddBefore(taskNode, task);
                    break;
                }

                taskNode = taskNode.Next;
            }

            if (taskNode == null)
                _readyTasks.AddLast(task);

            Progress();
        }


        private void FixedUpdate()
        {
            Progress();
        }

        private void Progress()
        {
            var tastNode = _doingTasks.Last;
            while (tastNode != null)
            {
                var task = tastNode.Value;
                // Previous is read before any removal, so removing the current node does not break
                // the backward walk.
                tastNode = tastNode.Previous;

                if (task.State == LoadState.Doing)
                {
                    task.Update();
                    continue;
                }

                if (task.State > LoadState.Doing)
                {
                    _doingTasks.Remove(task);
                    continue;
                }
            }

            // Only one task starts per call, so a burst of queued tasks ramps up one per Perform
            // or FixedUpdate.
            if (CurrParallelQuantity < maxParallelQuantity && _readyTasks.Count > 0)
            {
                LoadTask task = _readyTasks.First.Value;
                _readyTasks.RemoveFirst();
                _doingTasks.AddLast(task);
                task.OnStart();
            }
        }

        public void ReleaseTask(LoadTask task)
        {
            if (_readyTasks.Contains(task))
            {
                _readyTasks.Remove(task);
                return;
            }

            if (_doingTasks.Contains(task))
            {
                _doingTasks.Remove(task);
            }
        }

        public void ReleaseAll()
        {
            _readyTasks.Clear();
            // Running tasks are cancelled, while ready ones are dropped without any notification.
            foreach (var doingTask in _doingTasks) doingTask.Cancel();
            _doingTasks.Clear();
        }
    }
}
