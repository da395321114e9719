/*
 * Records a target Transform's pose at a fixed real-time interval and plays a ReplayRecord back by
 * interpolating between the stored frames. Init must be called first, because recording and
 * playback do nothing without a target; it also picks up the optional Rigidbody and
 * DroneController. Update advances both the recording timer and the playback clock with unscaled
 * time, so the time scale affects neither. During playback the Rigidbody is made kinematic and the
 * motor is turned off, and StopPlay restores their earlier states.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 录制的帧数据
    /// </summary>
    [System.Serializable]
    public class ReplayFrame
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// 录制记录
    /// </summary>
    [System.Serializable]
    public class ReplayRecord
    {
        public string title;
        public float recordInterval;
        /// <summary>
        /// Time from the first to the last frame; e.g. 91 frames at 1/30 s give 3 s, and a single
        /// frame gives 0.
        /// </summary>
        public float Duration => Mathf.Max(0f, (frames.Count - 1) * recordInterval);
        public List<ReplayFrame> frames = new List<ReplayFrame>();
    }

    /// <summary>
    /// 无人机过去位置录制/回放器
    /// </summary>
    public class DroneReplayRecorder : MonoBehaviour
    {
        [Header("录制设置")]
        [Tooltip("录制间隔（秒），默认 1/30 即每秒 30 帧")]
        public float recordInterval = 1f / 30f;

        // 录制状态
        private Transform _target;
        private Rigidbody _targetRigidbody;
        private DroneController _droneController;
        private List<ReplayFrame> _recordingFrames = new List<ReplayFrame>();
        private float _recordTimer;
        private bool _isRecording;
        private string _recordTitle;

        // 回放状态
        private ReplayRecord _playRecord;
        private float _playTime;
        private bool _isPlaying;
        private bool _isPaused;
        private bool _wasKinematic;
        private bool _wasMotorOn;

        // 公共属性
        public bool IsRecording => _isRecording;
        public bool IsPlaying => _isPlaying && !_isPaused;
        /// <summary>
        /// Fraction 0 to 1 of the played duration; it is 0 when nothing is loaded or the record has
        /// zero duration, which also avoids dividing by zero.
        /// </summary>
        public float PlayProgress => _playRecord != null && _playRecord.Duration > 0 ? Mathf.Clamp01(_playTime / _playRecord.Duration) : 0f;

        // ==================== 初始化 ====================

        public void Init(Transform target)
        {
            _target = target;
            if (target != null)
            {
                _targetRigidbody = target.GetComponent<Rigidbody>();
                _droneController = target.GetComponent<DroneController>();
            }
        }

        // ==================== 录制 ====================

        public void StartRecord(string title = "")
        {
            if (_target == null) return;

            _recordingFrames.Clear();
            _recordTimer = 0f;
            _recordTitle = title;
            _isRecording = true;

            // Stores the starting pose at once, so frame 0 is the pose at the call and each later
            // frame follows one recordInterval after the previous one.
            CaptureFrame();
        }

        public ReplayRecord StopRecord()
        {
            if (!_isRecording) return null;

            _isRecording = false;

            // A single frame has no span to interpolate, so such takes are dropped; the list is
            // copied because the next StartRecord clears _recordingFrames.
            if (_recordingFrames.Count < 2) return null;

            return new ReplayRecord
            {
                title = _recordTitle,
                recordInterval = recordInterval,
                frames = new List<ReplayFrame>(_recordingFrames)
            };
        }

        // ==================== 回放 ====================

        public void Play(ReplayRecord record)
        {
            if (record == null || record.frames.Count < 2 || _target == null) return;

            // Restores the physics and motor state of any earlier playback before saving the
            // current state, so the saved values are the real ones and not the ones playback
            // forced.
            StopPlay();

            _playRecord = record;
            _playTime = 0f;
            _isPlaying = true;
            _isPaused = false;

            // 保存并禁用物理
            if (_targetRigidbody != null)
            {
                _wasKinematic = _targetRigidbody.isKinematic;
                _targetRigidbody.isKinematic = true;
            }

            if (_droneController != null)
            {
                _wasMotorOn = _droneController.IsMotorOn;
                _droneController.IsMotorOn = false;
            }

            ApplyFrameByTime(0f);
        }

        public void StopPlay()
        {
            // Counting a loaded record as playing lets a playback that reached its end, where
            // _isPlaying is already false, still restore physics and the motor.
            bool wasPlaying = _isPlaying || _playRecord != null;
            _isPlaying = false;
            _isPaused = false;

            // 恢复物理
            if (wasPlaying)
            {
                if (_targetRigidbody != null)
                    _targetRigidbody.isKinematic = _wasKinematic;
                if (_droneController != null)
                    _droneController.IsMotorOn = _wasMotorOn;
            }

            _playRecord = null;
            _playTime = 0f;
        }

        public void PausePlay()
        {
            _isPaused = true;
        }

        public void ResumePlay()
        {
            if (_playRecord == null) return;
            // Playback restarts only if the clock is short of the end; after SetProgress moves it
            // back, resuming continues from that point.
            _isPlaying = _playTime < _playRecord.Duration;
            _isPaused = false;
        }

        public void SetProgress(float t)
        {
            if (_playRecord == null) return;
            _playTime = Mathf.Clamp01(t) * _playRecord.Duration;
            ApplyFrameByTime(_playTime);
        }

        // ==================== Update ====================

        private void Update()
        {
            if (_isRecording && _target != null)
            {
                float dt = Time.unscaledDeltaTime;
                _recordTimer += dt;
                // Catches up when a frame lasts longer than the interval; e.g. dt 0.1 s at 1/30 s
                // captures 3 frames and carries the small remainder into the next frame.
                while (_recordTimer >= recordInterval)
                {
                    _recordTimer -= recordInterval;
                    CaptureFrame();
                }
            }

            if (_isPlaying && !_isPaused && _playRecord != null)
            {
                _playTime += Time.unscaledDeltaTime;
                if (_playTime >= _playRecord.Duration)
                {
                    // Clamping to the end shows the last frame exactly before playback stops.
                    _playTime = _playRecord.Duration;
                    _isPlaying = false;
                }
                ApplyFrameByTime(_playTime);
            }
        }

        // ==================== 私有方法 ====================

        private void CaptureFrame()
        {
            _recordingFrames.Add(new ReplayFrame
            {
                position = _target.position,
                rotation = _target.rotation
            });
        }

        private void ApplyFrameByTime(float time)
        {
            if (_playRecord == null || _playRecord.frames.Count == 0 || _target == null) return;

            var frames = _playRecord.frames;
            // Falls back to 30 frames per second when a record carries no positive interval.
            float interval = _playRecord.recordInterval > 0 ? _playRecord.recordInterval : 1f / 30f;
            float frameFloat = time / interval;
            int idx0 = Mathf.Clamp(Mathf.FloorToInt(frameFloat), 0, frames.Count - 1);
            int idx1 = Mathf.Clamp(idx0 + 1, 0, frames.Count - 1);
            // Example: time 0.05 s at 1/30 s gives frameFloat 1.5, so idx0 is 1, idx1 is 2 and t
            // is 0.5; at the end idx1 is clamped to the last frame and t is 0.
            float t = Mathf.Clamp01(frameFloat - idx0);

            _target.position = Vector3.Lerp(frames[idx0].position, frames[idx1].position, t);
            _target.rotation = Quaternion.Slerp(frames[idx0].rotation, frames[idx1].rotation, t);
        }
    }
}
