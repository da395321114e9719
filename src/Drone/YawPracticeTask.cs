/*
 * Runs a training step with only the yaw axis live. It completes after yaw is held at or below
 * -0.1 and then at or above 0.1, each for requiredDuration seconds without a break, so unlike the
 * other stick drills the negative side comes first. StartTask locks the other axes and clears the
 * state. SubTask.Update calls CheckCompleted each frame while the step is on, and a true result
 * lets the base class call FinishTask.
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
    public class YawPracticeTask : SubTask
    {
        /// <summary>
        /// Seconds each side must be held; serialized per instance, with a default of 2.
        /// </summary>
        [SerializeField] private float requiredDuration = 2f;

        private YeInputModule inputModule;
        private bool hasLeft;
        private bool hasRight;
        private float leftTimer;
        private float rightTimer;

        private void Start()
        {
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
        }

        public override void StartTask()
        {
            // base.StartTask sets IsOn and raises onTaskStarted before the module is fetched and
            // the axes are locked.
            base.StartTask();
            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            // Yaw is the only live axis, and every enable value is zeroed.
            inputModule.EnableThrust = false;
            inputModule.EnableYaw = true;
            inputModule.EnablePitch = false;
            inputModule.EnableRoll = false;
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
            hasLeft = false;
            hasRight = false;
            leftTimer = 0f;
            rightTimer = 0f;
        }

        public override bool CheckCompleted()
        {
            if (!IsOn || IsCompleted) return false;
            // Returns false without progress while the step is inactive, completed, or lacking an
            // input module.
            if (inputModule == null) return false;

            // 读取原始偏航值，范围约 [-1, 1]，负值向左，正值向右
            float rawYaw = inputModule.rawYaw;

            // 负方向持续检测
            if (rawYaw <= -0.1f)
            {
                // Here hasLeft and leftTimer track the left (negative) hold, and
                // hasRight and rightTimer track the right hold.
                if (!hasLeft)
                {
                    // For example, with requiredDuration 2 and steady 0.02 s frames, about 100
                    // frames at or below -0.1 reach 2 and set hasLeft. The clamp keeps the
                    // countdown at 0.0 rather than below it.
                    leftTimer += Time.deltaTime;
                    if (leftTimer >= requiredDuration)
                    {
                        leftTimer = requiredDuration;
                        hasLeft = true;
                    }
                }
            }
            else
            {
                // A frame above -0.1 restarts the left hold; once hasLeft is set, this only zeroes
                // a timer that is no longer displayed.
                leftTimer = 0f;
            }

            // 正方向持续检测（仅在负方向完成后开始）
            if (hasLeft && !hasRight)
            {
                // The right hold counts only in the second phase and restarts whenever rawYaw
                // drops below 0.1.
                if (rawYaw >= 0.1f)
                {
                    rightTimer += Time.deltaTime;
                    if (rightTimer >= requiredDuration)
                    {
                        rightTimer = requiredDuration;
                        hasRight = true;
                    }
                }
                else
                {
                    rightTimer = 0f;
                }
            }
            else
            {
                rightTimer = 0f;
            }

            if (!hasLeft)
            {
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控偏航杆向左"), AlertInfoType.General);
                // The countdown is requiredDuration minus the timer to one decimal; for example, 2
                // - 1.5 shows 0.5s. An empty Warning string clears it when no hold is running.
                if (leftTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - leftTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            else
            {
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("操控偏航杆向右"), AlertInfoType.General);
                if (rightTimer > 0f)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation("倒计时") + ": " + (requiredDuration - rightTimer).ToString("0.0") + "s", AlertInfoType.Warning);
                else
                    GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
            }
            // Both flags stay true until ResetState runs from OnReset or StartTask.
            return hasLeft && hasRight;
        }
    }

}
