/*
 * Runs a training step with only the roll axis live that completes after roll is held at or above
 * 0.1 and then at or below -0.1, each for requiredDuration seconds without interruption. StartTask
 * locks the other axes and clears the state. SubTask.Update calls CheckCompleted each frame while
 * the step is on, and a true result makes the base class call FinishTask, which this class extends
 * to disable all four axes.
 */
using LeafDronePhysics;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using Vector3 = UnityEngine.Vector3;
using JALSALOR.Foundation;

namespace Drone
{
    public class RollPracticeTask : SubTask
    {
        /// <summary>
        /// Public and serialized, so the hold length can be set per instance; the default is 2
        /// seconds.
        /// </summary>
        [SerializeField] public float requiredDuration = 2f;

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

        /// <summary>
        /// After the base call clears IsOn, sets IsCompleted and raises onTaskCompleted, all four
        /// axes are turned off; the enable values are left as they were.
        /// </summary>
        protected override void FinishTask()
        {
            base.FinishTask();
            if (inputModule != null)
            {
                // 禁用油门 偏航 俯仰 横滚
                inputModule.EnableThrust = false;
                inputModule.EnableYaw = false;
                inputModule.EnablePitch = false;
                inputModule.EnableRoll = false;
            }
        }

        public override void StartTask()
        {
            base.StartTask();
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            // 禁用油门 偏航 俯仰
            inputModule.EnableThrust = false;
            inputModule.EnableYaw = false;
            inputModule.EnablePitch = false;
            // Roll is the only live axis, and every enable value is zeroed.
            inputModule.EnableRoll = true;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue = 0f;
            inputModule.enableRollValue = 0f;
            inputModule.enablePitchValue = 0f;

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
            if (!IsOn || IsCompleted) return false;
            // Before Start or StartTask finds a module, the check returns false, so the step stays
            // on without progress.
            if (inputModule == null) return false;

            // 读取原始横滚值，范围约 [-1, 1]
            float rawRoll = inputModule.rawRoll;

            // 正方向持续检测
            if (rawRoll >= 0.1f)
            {
                if (!hasPositive)
                {
                    // For example, with frames of about 0.0167 s, roughly 120 consecutive frames
                    // at or above 0.1 reach 2 s. The timer is clamped to requiredDuration so the
                    // countdown cannot go negative.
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
                // A frame inside the deadzone, such as rawRoll 0.05, restarts the positive hold.
                positiveTimer = 0f;
            }

            // 负方向持续检测，仅在正方向完成后开始
            if (hasPositive && !hasNegative)
            {
                // Negative progress counts only after the positive phase, and the outer else keeps
                // this timer at zero before then.
                if (rawRoll <= -0.1f)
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
                // The positive hold (a roll to the right) is paired with this prompt key and the
                // negative hold with the next, so what the trainee reads comes from the key text.
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控横滚杆向右"), AlertInfoType.General);
                // The Warning channel gets the remaining seconds, or an empty string that clears
                // it when no hold is in progress.
                if (positiveTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - positiveTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            else
            {
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控横滚杆向左"), AlertInfoType.General);
                if (negativeTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - negativeTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            // Both flags stay set until ResetState, so a completed phase cannot be lost mid-step.
            return hasPositive && hasNegative;
        }
    }

}
