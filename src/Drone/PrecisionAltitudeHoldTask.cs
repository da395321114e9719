/*
 * Runs a gate-flying step in which only the thrust axis is live, completing when the PassManager
 * reports IsOver after a pass. StartTask locks the other axes and subscribes OnPlayerPass to
 * passManager.onPlayerPass. Each pass event checks IsOver and sets IsCompleted, and SubTask.Update
 * then sees it through the base CheckCompleted and calls FinishTask. OnReset and OnDestroy reset
 * or release the pass manager, turn all four axes back on and unsubscribe.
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
    public class PrecisionAltitudeHoldTask : SubTask
    {
        [SerializeField] private PassManager passManager;
        private YeInputModule inputModule;
		/// <summary>
		/// Besides startTrans, toggles the pass manager's GameObject with the step, so the gates
		/// are active only while the step is on. The setter dereferences passManager, and
		/// TaskManager's Awake reaches it through OnReset before this Start's GetComponent fallback
		/// can run, so the field needs an Inspector value.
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
            // Without an input module the step is on but neither axis-locked nor listening for
            // passes.
            if (inputModule == null) return;

            inputModule.EnableThrust = true;
            inputModule.EnableYaw = false;
            inputModule.EnablePitch = false;
            inputModule.EnableRoll = false;
            // Pitch stays disabled, but its enable value is set to 0.3 rather than 0.
            inputModule.enablePitchValue = 0.3f;
            inputModule.enableYawValue = 0f;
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

            if(passManager != null && passManager.IsOver)
            {
                // Sets the flag only; FinishTask runs in the next SubTask.Update.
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
