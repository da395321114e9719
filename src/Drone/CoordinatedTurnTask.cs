/*
 * Trains yaw-and-pitch turns through a gate course. Starting the task switches off thrust and roll
 * on the current drone's input module, resets the PassManager and listens for gate passes, and the
 * task completes once every gate is passed. Turning the task on or off also shows or hides the
 * start marker and the course. OnReset and OnDestroy switch all four input axes back on and
 * unsubscribe from the course.
 */
using LeafDronePhysics;
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public class CoordinatedTurnTask : SubTask
    {
        [SerializeField]
        private PassManager passManager;

        private YeInputModule inputModule;

        /// <summary>
        /// Setting IsOn toggles the start marker and the gate course with it, so the course shows
        /// only while this task is on; passManager must be assigned before the first set.
        /// </summary>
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

        private void Start()
        {
            if (MonoSingleton<TrainingController>.Instance?.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            if (passManager == null)
            {
                passManager = GetComponent<PassManager>();
            }
        }

        public override void StartTask()
        {
            base.StartTask();
            // The input module is looked up again here because the current drone may change after
            // Start ran. With no drone the task starts without locking axes or listening to gates.
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            
            if (inputModule == null)
            {
                return;
            }

            // Thrust and roll are switched off and their fixed values zeroed, leaving only yaw and
            // pitch under player control.
            inputModule.EnableThrust = false;
            inputModule.EnableYaw = true;
            inputModule.EnablePitch = true;
            inputModule.EnableRoll = false;
            inputModule.enableThrustValue = 0f;
            inputModule.enableRollValue = 0f;

            passManager.OnReset();
            if (passManager != null)
            {
                // Each StartTask adds one subscription; OnReset and OnDestroy remove it.
                passManager.onPlayerPass += OnPlayerPass;
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            RestoreDefaultInputSettings();
            if (passManager != null)
            {
                passManager.onPlayerPass -= OnPlayerPass;
            }
        }

        private void OnDestroy()
        {
            RestoreDefaultInputSettings();
            if (passManager != null)
            {
                passManager.onPlayerPass -= OnPlayerPass;
            }
        }

        void OnPlayerPass(int index, float angle)
        {
            if (!IsOn || IsCompleted)
                return;
            // Completion waits for IsOver, so only passing the last gate finishes the task.
            if (passManager != null && passManager.IsOver)
            {
                IsCompleted = true;
            }
        }

        /// <summary>
        /// Does nothing if the module was never found; otherwise it re-enables every axis and
        /// zeroes all four fixed values.
        /// </summary>
        private void RestoreDefaultInputSettings()
        {
            if (inputModule == null)
            {
                return;
            }
            inputModule.EnableThrust = true;
            inputModule.EnableYaw = true;
            inputModule.EnablePitch = true;
            inputModule.EnableRoll = true;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue=0;
            inputModule.enablePitchValue=0;
            inputModule.enableRollValue = 0f;
        }
    }
}
