/*
 * Completes once every gate of the assigned PassManager has been passed. Turning the task on or
 * off also shows or hides the start marker and the course.
 */
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public class PassTask : SubTask
    {
        public PassManager passManager;

        public override bool IsOn
        {
            get => _isOn;
            protected set
            {
                _isOn = value;
                startTrans.gameObject.SetActive(value);
                passManager.gameObject.SetActive(value);
            }
        }

        public override void StartTask()
        {
            passManager.onPlayerPass += OnPlayerPass;
            base.StartTask();
        }

        public override void OnReset()
        {
            // The course goes back to gate 0 before the base reset.
            passManager.OnReset();
            base.OnReset();
        }

        void OnPlayerPass(int index, float angle)
        {
            // Each gate pass recomputes completion, which becomes true only after the last gate.
            IsCompleted = passManager.IsOver;
        }
    }
}
