/*
 * Sequences the SubTask children found in Awake: it resets each one and relays their start and
 * completion events. On completion it announces progress, plays a sound and advances CurrIndex,
 * whose setter starts the next task unless that task is already completed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;
using I2.Loc;

namespace Drone
{
    public class TaskManager : MonoBehaviour
    {
        private int _currIndex;
        public int CurrIndex
        {
            get => _currIndex;
            private set
            {
                // Clamped to the last index, so advancing past the final task re-selects it, and
                // because that task is completed nothing starts. With no tasks, Math.Clamp throws
                // because min exceeds max.
                _currIndex = Math.Clamp(value, 0, Tasks.Length - 1);
                SubTask task = Tasks[_currIndex];
                if (task.IsCompleted)
                    return;

                task.StartTask();
            }
        }

        public SubTask CurrTask => Tasks[CurrIndex];

        public SubTask[] Tasks { get; private set; }

        public AudioSource completedSource;

        public UnityAction<SubTask> onTaskStarted;
        public UnityAction<SubTask> onTaskCompleted;

        private void Awake()
        {
            Tasks = GetComponentsInChildren<SubTask>();
            foreach (var task in Tasks)
            {
                task.OnReset();
                task.onTaskStarted += OnTaskStarted;
                task.onTaskCompleted += OnTaskCompleted;
            }
        }

        private void OnTaskStarted(SubTask task)
        {
            onTaskStarted?.Invoke(task);
        }

        private void OnTaskCompleted(SubTask task)
        {

            if (CurrIndex == Tasks.Length - 1)
            {
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("恭喜你已经完成全部教程"), AlertInfoType.General);
            }
            else
            {
                string str = LocalizationManager.GetTranslation("恭喜你完成第几关");
                // Uses the position before advancing, plus one: finishing the task at index 0
                // fills {index} with 1.
                str = str.Replace("{index}", string.Format("{0}", CurrIndex + 1));
                GameManager.onAlertInfo?.Invoke(str, AlertInfoType.General);
            }
            completedSource?.Play();
            CurrIndex++;

            // The next task has already started, and raised its own start event, before listeners
            // hear of this completion.
            onTaskCompleted?.Invoke(task);
        }

        public void OnReset()
        {
            foreach (var task in Tasks)
            {
                task.OnReset();
            }
            CurrIndex = 0; // 重置为第一个任务
        }
    }

}
