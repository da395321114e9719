/*
 * Runs a training step that leaves only the pitch stick live and completes after the trainee holds
 * pitch past 0.1 in the positive direction, then past -0.1 in the negative direction, each for
 * requiredDuration seconds without a break. StartTask locks the other three axes and clears the
 * hold state. SubTask.Update then calls CheckCompleted every frame while the step is on, which
 * advances two timers and two flags and pushes a prompt plus a countdown through
 * GameManager.onAlertInfo. A true result there lets the base class call FinishTask.
 */
using DG.Tweening;
using DroneSoccerAI;
using I2.Loc;
using LeafDronePhysics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;
using JALSALOR.Foundation;

namespace Drone
{
    public class PitchPracticeTask : SubTask
    {
        /// <summary>
        /// Seconds each direction must be held continuously; with the default 2, that is about 120
        /// frames at 60 fps.
        /// </summary>
        [SerializeField] public float requiredDuration = 2f;

        /// <summary>
        /// Hold state: the positive flag and timer belong to the first phase and the negative pair
        /// to the second; ResetState zeroes all four.
        /// </summary>
        private YeInputModule inputModule;
        private bool hasPositive;
        private bool hasNegative;
        private float positiveTimer;
        private float negativeTimer;

        private void Start()
        {
            // Looks up the current drone's input module early; StartTask repeats the lookup so the
            // drone current at start time is the one used.
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
        }

        public override void StartTask()
        {
            // The base call comes first: it sets IsOn, which shows startTrans, and raises
            // onTaskStarted before any axis is locked.
            base.StartTask();
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            // 禁用油门 偏航 横滚
            inputModule.EnableThrust = false;
            inputModule.EnableYaw = false;
            inputModule.EnablePitch = true;
            inputModule.EnableRoll = false;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue = 0f;
            inputModule.enableRollValue = 0f;
            inputModule.enablePitchValue = 0f;

            // Clears both phases so a restarted step begins again from the positive hold.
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
            // Once IsCompleted is set the check returns false; a missing input module leaves the
            // step on but never advancing.
            if (!IsOn || IsCompleted) return false;
            if (inputModule == null) return false;

            // 读取原始俯仰值，范围约 [-1, 1]，负值向后/负方向，正值向前/正方向
            float rawPitch = inputModule.rawPitch;

            // 正方向持续检测
            if (rawPitch >= 0.1f)
            {
                if (!hasPositive)
                {
                    // Accumulates frame time while the stick stays at or above 0.1. For example,
                    // with requiredDuration 2, a run reaching 2.01 s is clamped to 2 and sets
                    // hasPositive, which freezes this phase.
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
                // Any frame inside the deadzone or on the negative side restarts the positive hold
                // from zero; after hasPositive is set this only zeroes a timer that is no longer
                // shown.
                positiveTimer = 0f;
            }

            // 负方向持续检测（仅在正方向完成后开始）
            if (hasPositive && !hasNegative)
            {
                // The negative timer runs only in the second phase, so pulling back before the
                // forward hold is done earns nothing, and any frame above -0.1 restarts it.
                if (rawPitch <= -0.1f)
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
                // Sent every frame: the general prompt for the current phase, then a Warning line
                // with the remaining time, or an empty string that clears an earlier countdown.
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控俯仰杆向前"), AlertInfoType.General);
                // The remaining time is requiredDuration minus the timer to one decimal; for
                // example, 2 - 0.5 shows 1.5s.
                if (positiveTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - positiveTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            else
            {
                // On the frame hasNegative is set, the timer equals requiredDuration, so the
                // countdown reads 0.0s once before the step finishes.
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控俯仰杆向后"), AlertInfoType.General);
                if (negativeTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - negativeTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            // This is true only after both holds; SubTask.Update then calls FinishTask, which
            // turns the step off.
            return hasPositive && hasNegative;
        }
    }

}
