/*
 * Links a VideoPlayer to a progress slider and a play/pause toggle. Start prepares the video,
 * falling back to a VideoPlayer on this object if none is assigned. Each frame the slider follows
 * playback as a 0–1 fraction of frames, unless the user is dragging. Moving the slider while the
 * left mouse button is held sets the dragging flag and seeks to the matching frame. Releasing the
 * button hands the slider back to playback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Drone
{
    public class VideoPlayerController : MonoBehaviour
    {
        [Header("Video Player")] public VideoPlayer videoPlayer;

        [Header("UI Controls")] public Slider progressSlider;

        /// <summary>
        /// SeekVideo sets this while the left button is held, and Update clears it on release.
        /// </summary>
        public bool isDragging = false;

        void Start()
        {
            // 确保视频播放器已经配置
            if (videoPlayer == null)
            {
                videoPlayer = GetComponent<VideoPlayer>();
                if (videoPlayer == null)
                {
                    Debug.LogError("No VideoPlayer component found!");
                    return;
                }
            }

            // 初始化时将滑动条绑定视频播放
            if (progressSlider != null)
            {
                progressSlider.onValueChanged.AddListener(SeekVideo);
            }

            // 当视频加载完毕后播放
            videoPlayer.prepareCompleted += OnVideoPrepared;
            videoPlayer.Prepare();
        }

        void Update()
        {
            // 更新进度条，只有当用户不是在拖动滑块时更新
            if (progressSlider != null && videoPlayer.isPlaying && !isDragging && videoPlayer.frameCount > 0)
            {
                // Example: frame 150 of 600 gives 0.25.
                float progress = (float)videoPlayer.frame / videoPlayer.frameCount;
                progressSlider.SetValueWithoutNotify(progress); // 防止SetValue触发回调
            }

            // 检查鼠标松开事件
            if (isDragging && Input.GetMouseButtonUp(0))
            {
                isDragging = false; // 鼠标松开后允许进度条更新
            }
        }

        // 视频准备完成后的回调
        private void OnVideoPrepared(VideoPlayer vp)
        {
            // 设定进度条初始值
            if (progressSlider != null)
            {
                progressSlider.maxValue = 1f;
            }
        }

        // 进度条拖动时更新视频
        private void SeekVideo(float progress)
        {
            // Changes that arrive while the left button is up are ignored, so only pointer drags
            // seek.
            if (videoPlayer.frameCount > 0)
            {
                // 只有当鼠标按下并拖动进度条时，isDragging 为 true
                if (Input.GetMouseButton(0)) // 0 是鼠标左键
                {
                    isDragging = true;
                    // Example: progress 1 on a 600-frame video gives 600, which the clamp lowers
                    // to the last frame, 599.
                    long targetFrame = (long)(progress * videoPlayer.frameCount);
                    targetFrame =
                        (long)Mathf.Clamp(targetFrame, 0, videoPlayer.frameCount - 1); // 确保targetFrame不会超出有效范围
                    videoPlayer.frame = targetFrame; // 设置视频帧
                }
            }
        }

        // 播放/暂停按钮控制
        public void TogglePlayPause(bool isOn)
        {
            if (isOn)
            {
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Unsubscribes both handlers added in Start.
        /// </summary>
        void OnDestroy()
        {
            // 清理资源
            if (videoPlayer != null)
            {
                videoPlayer.prepareCompleted -= OnVideoPrepared;
            }

            if (progressSlider != null)
            {
                progressSlider.onValueChanged.RemoveListener(SeekVideo);
            }
        }
    }
}
