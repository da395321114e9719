/*
 * Runs the replay screen for a recorded flight. OpenReplay checks the record, hides the
 * examination view and starts playback on the DroneReplayRecorder taken from the examination
 * controller. The progress slider seeks, and the play toggle pauses or resumes. Update copies the
 * recorder's progress back to the slider without firing its listener, and _isDragging halts that
 * copy while the user holds the slider, so the two don't compete. OnBackClick stops playback and
 * brings the examination view back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace Drone
{
    /// <summary>
    /// 飞行数据库回放界面
    /// 进度拉条 + 播放/暂停开关 + 返回
    /// </summary>
    public class UIFlightReplayView : MonoBehaviour
    {
        [Header("UI 引用")]
        [Tooltip("返回按钮：停止回放并关闭本界面，恢复考核界面")]
        public Button backBtn;
        [Tooltip("进度拉条：拖动控制回放进度（0~1）")]
        public Slider progressSlider;
        [Tooltip("播放/暂停开关：勾选=播放，取消=暂停")]
        public Toggle playToggle;
        [Tooltip("回放期间需要隐藏的考核界面（点返回后恢复显示）")]
        public EVRENOExaminationView examinationView;

        /// <summary>
        /// Taken from the examination controller on the first OpenReplay; until then it is null,
        /// and the handlers and Update do nothing.
        /// </summary>
        private DroneReplayRecorder _recorder;
        /// <summary>
        /// True from pointer down on the slider until pointer up or drag end.
        /// </summary>
        private bool _isDragging;
        private bool _initialized;

        /// <summary>
        /// 确保事件监听只绑定一次（覆盖"对象不激活导致 Start 不执行"的情况）
        /// </summary>
        private void EnsureInit()
        {
            // Listeners are cleared before binding, and the flag keeps later OpenReplay calls from
            // binding them again.
            if (_initialized) return;
            _initialized = true;

            if (backBtn != null)
            {
                backBtn.onClick.RemoveAllListeners();
                backBtn.onClick.AddListener(OnBackClick);
            }
            if (progressSlider != null)
            {
                progressSlider.onValueChanged.RemoveAllListeners();
                progressSlider.onValueChanged.AddListener(OnProgressChanged);
                AddDragDetect(progressSlider.gameObject);
            }
            if (playToggle != null)
            {
                playToggle.onValueChanged.RemoveAllListeners();
                playToggle.onValueChanged.AddListener(OnPlayToggleChanged);
            }
        }

        /// <summary>
        /// 为拉条添加拖拽检测：按下时暂停刷新，松开后根据播放开关决定是否继续
        /// </summary>
        private void AddDragDetect(GameObject target)
        {
            // Reuses an existing EventTrigger if there is one; the entries are added only once
            // because EnsureInit guards this call.
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            if (trigger == null) trigger = target.AddComponent<EventTrigger>();

            // 按下：标记拖拽中，暂停播放
            var beginEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            beginEntry.callback.AddListener(_ =>
            {
                _isDragging = true;
                if (_recorder != null) _recorder.PausePlay();
            });
            trigger.triggers.Add(beginEntry);

            // 松开：结束拖拽，应用当前开关状态
            var upEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            upEntry.callback.AddListener(_ => OnDragEnd());
            trigger.triggers.Add(upEntry);

            // 拖拽结束兜底
            var endEntry = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
            endEntry.callback.AddListener(_ => OnDragEnd());
            trigger.triggers.Add(endEntry);
        }

        private void OnDragEnd()
        {
            _isDragging = false;
            if (_recorder == null) return;

            // 跳转完成后，如果开关是开的就继续播放，否则保持暂停
            if (playToggle == null || playToggle.isOn)
            {
                // A missing toggle is treated as play.
                _recorder.ResumePlay();
            }
        }

        /// <summary>
        /// 外部调用：开始回放某条记录（由 UIFlightDataView 的回放按钮触发）
        /// </summary>
        public void OpenReplay(ReplayRecord record)
        {
            EnsureInit();

            // Fewer than two frames counts as nothing to replay.
            if (record == null || record.frames == null || record.frames.Count < 2)
            {
                Debug.LogWarning("回放数据为空，无法回放");
                return;
            }

            // 查找全局的回放录制器
            if (_recorder == null && EVRENOExaminationController.Instance != null)
            {
                _recorder = EVRENOExaminationController.Instance.ReplayRecorder;
            }

            if (_recorder == null)
            {
                Debug.LogWarning("未找到回放录制器 DroneReplayRecorder");
                return;
            }

            // 隐藏考核界面
            if (examinationView == null)
                examinationView = FindFirstObjectByType<EVRENOExaminationView>();
            if (examinationView != null)
                examinationView.Show(false);

            // The slider and toggle below are reset without notify, so OnProgressChanged and
            // OnPlayToggleChanged don't seek or resume before Play starts.
            gameObject.SetActive(true);

            // 重置进度条和开关
            if (progressSlider != null) progressSlider.SetValueWithoutNotify(0f);
            if (playToggle != null) playToggle.SetIsOnWithoutNotify(true); // 默认播放
            _isDragging = false;

            _recorder.Play(record);
            Debug.Log($"开始回放：{record.title}，帧数 {record.frames.Count}");
        }

        /// <summary>
        /// 点击返回按钮
        /// </summary>
        public void OnBackClick()
        {
            // 停止回放
            if (_recorder != null)
            {
                _recorder.StopPlay();
            }

            _isDragging = false;

            // 关闭回放界面
            gameObject.SetActive(false);

            // 恢复考核界面显示
            if (examinationView != null)
                examinationView.Show(true);
        }

        /// <summary>
        /// 拉条值变化
        /// </summary>
        private void OnProgressChanged(float value)
        {
            // Runs only for user changes, since Update and OpenReplay set the slider without
            // notify.
            if (_recorder != null)
            {
                _recorder.SetProgress(value);
            }
        }

        /// <summary>
        /// 播放/暂停开关变化
        /// </summary>
        private void OnPlayToggleChanged(bool isOn)
        {
            if (_recorder == null) return;

            // At the end (progress 1), switching play on rewinds to 0 first, so the toggle also
            // restarts playback.
            if (isOn)
            {
                // 如果已经播完（进度到 1），从头播放
                if (_recorder.PlayProgress >= 1f)
                {
                    _recorder.SetProgress(0f);
                }
                _recorder.ResumePlay();
            }
            else
            {
                _recorder.PausePlay();
            }
        }

        private void Update()
        {
            if (_recorder == null) return;

            // 播放中才刷新拉条，拖拽/暂停时不刷新（否则会闪烁或抢走拖拽）
            if (_recorder.IsPlaying && progressSlider != null && !_isDragging)
            {
                progressSlider.SetValueWithoutNotify(_recorder.PlayProgress);
            }

            // 播完后自动把开关复位成暂停状态
            if (playToggle != null && playToggle.isOn && !_isDragging && !_recorder.IsPlaying && _recorder.PlayProgress >= 1f)
            {
                // When playback has stopped at progress 1 and the toggle is still on, the toggle
                // is turned off without notify. This avoids a PausePlay call, and switching it on
                // later rewinds through OnPlayToggleChanged.
                playToggle.SetIsOnWithoutNotify(false);
            }
        }
    }
}
