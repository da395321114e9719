/*
 * Runs a gate-flying step in which pitch is the only live axis and which completes once the
 * PassManager reports IsOver. StartTask locks thrust, yaw and roll, zeroes their enable values and
 * subscribes OnPlayerPass to the manager's pass event. Each pass sets IsCompleted once IsOver
 * holds, and SubTask.Update then calls FinishTask through the base CheckCompleted. OnReset and
 * OnDestroy reset the pass manager, re-enable all four axes and unsubscribe.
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
    /// <summary>
    /// 直线冲刺飞行任务：仅开放俯仰输入
    /// 穿越全部通过点后完成任务
    /// </summary>
    public class StraightSprintTask : SubTask
    {
        [SerializeField] private PassManager passManager;
        private YeInputModule inputModule;
		/// <summary>
		/// Shows or hides the pass manager's GameObject together with startTrans. TaskManager's
		/// Awake reaches this setter through OnReset before Start's GetComponent fallback runs, so
		/// passManager needs an Inspector value.
		/// </summary>
		override public bool IsOn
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
            // 获取无人机的输入模块
            if (MonoSingleton<TrainingController>.Instance?.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            
            // 如果没有在检查器中分配PassManager，尝试从当前物体获取
            if (passManager == null)
            {
                passManager = this.GetComponent<PassManager>();
            }
        }

        public override void StartTask()
        {
            base.StartTask();

            if (MonoSingleton<TrainingController>.Instance != null && MonoSingleton<TrainingController>.Instance.CurrentYeDrone != null)
            {
                inputModule = MonoSingleton<TrainingController>.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
            }
            // With no input module the step is marked on but has no axis lock and no pass
            // subscription, so no pass can complete it.
            if (inputModule == null) return;

            inputModule.EnableThrust = false;
            inputModule.EnableYaw = false;
            inputModule.EnablePitch = true;
            inputModule.EnableRoll = false;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue = 0f;
            // The pitch enable value is not set here and keeps whatever it held.
            inputModule.enableRollValue = 0f;

            // 任务开始时，重新注册穿越事件监听
            if (passManager != null)
            {
                passManager.onPlayerPass += OnPlayerPass;
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            passManager.OnReset();
            // 任务重置时，恢复四轴输入
            RestoreDefaultInputSettings();

            // 取消事件监听
            if (passManager != null)
            {
                passManager.onPlayerPass -= OnPlayerPass;
            }
        }

        private void OnDestroy()
        {
            passManager.OnReset();
            RestoreDefaultInputSettings();

            // 取消事件监听
            if (passManager != null)
            {
                passManager.onPlayerPass -= OnPlayerPass;
            }
        }
        /// <summary>
        /// 当无人机经过已检测过的PassTrigger时触发
        /// </summary>
        /// <param name="index">通过的触发器索引</param>
        /// <param name="angle">通过角度（单位：度）</param>
        private void OnPlayerPass(int index, float angle)
        {
            if (!IsOn || IsCompleted) return;

            // IsOver is read after each pass, so the pass that finishes the course is the one that
            // completes the step; FinishTask follows in the next SubTask.Update.
            if(passManager != null && passManager.IsOver)
            {
                IsCompleted = true;
            }
        }

        private void RestoreDefaultInputSettings()
        {
            if (inputModule == null) return;
            inputModule.EnableThrust = true;
            inputModule.EnableYaw = true;
            inputModule.EnablePitch = true;
            inputModule.EnableRoll = true;
            inputModule.enableThrustValue = 0f;
            inputModule.enableYawValue = 0f;
            inputModule.enablePitchValue = 0f;
            inputModule.enableRollValue = 0f;
        }
    }
}
