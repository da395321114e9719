/*
 * Runs the title screen. The idle video loops until the start button or a successful login calls
 * OnStartClick, which switches to the intro video, plays the scene's Timeline, tweens the camera
 * and hands off to SceneLoader. Both triggers share one handler, and SceneLoader.isLoading makes
 * later calls return early.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class StartView : MonoBehaviour
    {
        private PlayableDirector _director;
        private Transform _cmaTrans;
        private CameraRocker _cameraRocker;

        public LoginView loginView;
        public GameObject loopVideo;
        public GameObject startVideo;
        public GameObject trailGo;

        public CustomButton startBtn;

        public string loadSceneName = "Main";
        public int subViewIndex = 0;
        [Tooltip("加载页（可选）。Start 场景目前用开场动画代替加载页，留空即可。")]
        public LoadingView loadingView;

        private void Start()
        {
            loopVideo.SetActive(true);
            startVideo.SetActive(false);
            _cmaTrans = Camera.main.transform;
            _director = FindFirstObjectByType<PlayableDirector>();
            // Delegate.Combine appends OnStartClick, keeping any handlers already assigned to
            // these fields.
            startBtn.onClick = (UnityEngine.Events.UnityAction)System.Delegate.Combine(startBtn.onClick, new UnityEngine.Events.UnityAction(OnStartClick));
            _cameraRocker = FindFirstObjectByType<CameraRocker>();
            loginView.onLoginSuccess = (UnityEngine.Events.UnityAction)System.Delegate.Combine(loginView.onLoginSuccess, new UnityEngine.Events.UnityAction(OnStartClick));
            GameManager.Instance.subViewIndex = subViewIndex;
        }

        public void OnStartClick()
        {
            // 防止"开始游戏"被连点 / 登录成功回调被重复触发：
            // 一旦进入加载流程（SceneLoader.isLoading）就忽略后续点击。
            if (SceneLoader.isLoading)
            {
                return;
            }

            loopVideo.SetActive(false);
            startVideo.SetActive(true);
            _cameraRocker.enabled = false;
            _director.Play();
            GameManager.Instance.subViewIndex = subViewIndex;

            // 开场动画 Timeline 时长
            float playDuration = 0f;
            // The intro's length in seconds is passed to the loader; with no Timeline asset it
            // stays 0.
            if (_director.playableAsset != null) { playDuration = (float)_director.playableAsset.duration; }

            SceneLoader.Load(loadSceneName, loadingView, playDuration);

            // Tilts the camera to -20 degrees pitch over 0.3 s while the intro plays.
            _cmaTrans.DORotateQuaternion(Quaternion.Euler(new Vector3(-20, 0, 0)), 0.3f);
            trailGo.SetActive(true);
        }
    }
}
