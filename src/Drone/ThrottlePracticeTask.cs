/*
 * Runs a training step with only the thrust axis live and switches the drone camera to first
 * person. It completes after thrust is held at or above 0.1 and then at or below -0.1, each for
 * requiredDuration seconds in one unbroken run. SubTask.Update calls CheckCompleted every frame
 * while the step is on; that method updates the two hold phases and sends a prompt and a countdown
 * through GameManager.onAlertInfo. A true result makes the base class call FinishTask.
 */
using DG.Tweening;
using LeafDronePhysics;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Vector3 = UnityEngine.Vector3;
using JALSALOR.Foundation;

namespace Drone
{
    public class ThrottlePracticeTask : SubTask
    {
        /// <summary>
        /// Private but serialized, so it is set per instance in the Inspector; the default is 2
        /// seconds.
        /// </summary>
        [SerializeField] private float requiredDuration = 2f;

        private YeInputModule inputModule;
        private bool hasPositive;
        private bool hasNegative;
        private float positiveTimer;
        private float negativeTimer;

        private void Start()
        {
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
        }

        public override void StartTask()
        {
            base.StartTask();
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            inputModule.EnableThrust = true;
            inputModule.EnableYaw = false;
            inputModule.EnablePitch = false;
            inputModule.EnableRoll = false;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue = 0f;
            inputModule.enableRollValue = 0f;
            inputModule.enablePitchValue = 0f;

            // Sets the stored default camera mode as well as switching the live camera.
            FindAnyObjectByType<DroneCamera>().defaultCameraMode = (int)DroneCameraMode.FirstPerson;
            FindAnyObjectByType<DroneCamera>().ChangeCameraMode(DroneCameraMode.FirstPerson);
            // Clears both phases after the axis setup, so each start begins with the positive
            // hold.
            ResetState();
        }

        public override void OnReset()
        {
            base.OnReset();
            ResetState();
        }

        private void ResetState()
        {
            hasPositive = false;
            hasNegative = false;
            positiveTimer = 0f;
            negativeTimer = 0f;
        }
 
        public override bool CheckCompleted()
        {
            // Inactive or completed steps report false, and a missing module means no progress
            // while the step stays on.
            if (!IsOn || IsCompleted) return false;
            if (inputModule == null) return false;

            // 假设 rawThrust 范围是 [-1, 1]，负值放油门，正值拉油门
            float rawThrust = inputModule.rawThrust;

            // 正方向持续检测
            if (rawThrust >= 0.1f)
            {
                if (!hasPositive)
                {
                    // For example, with requiredDuration 2, a hold whose frame times sum to 2.02 s
                    // is clamped to 2 and sets hasPositive. Releasing to 0.05 before that restarts
                    // the timer at zero.
                    positiveTimer += Time.deltaTime;
                    if (positiveTimer >= requiredDuration)
                    {
                        positiveTimer = requiredDuration;
                        hasPositive = true;
                    }
                }
            }
            else
            {
                positiveTimer = 0f;
            }

            // 负方向持续检测（仅在正方向完成后开始）
            if (hasPositive && !hasNegative)
            {
                // This is counted only after the positive phase; before it, the outer else pins
                // this timer to zero, so an early negative input earns nothing.
                if (rawThrust <= -0.1f)
                {
                    negativeTimer += Time.deltaTime;
                    if (negativeTimer >= requiredDuration)
                    {
                        negativeTimer = requiredDuration;
                        hasNegative = true;
                    }
                }
                else
                {
                    negativeTimer = 0f;
                }
            }
            else
            {
                negativeTimer = 0f;
            }

            if (!hasPositive)
            {
                // The prompt and countdown are re-sent every frame; an empty Warning string clears
                // the countdown between holds.
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控油门杆使飞机上升"), AlertInfoType.General);
                if (positiveTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - positiveTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            else
            {
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控油门杆使飞机降落"), AlertInfoType.General);
                // On the finishing frame negativeTimer equals requiredDuration, so the last
                // countdown reads 0.0s.
                if (negativeTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - negativeTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            return hasPositive && hasNegative;
        }
    }
}
