/*
 * Shows a paused result panel with the run time, a medal picked from per-scene thresholds, and a
 * leaderboard. Start subscribes UpdateLastTime to GameController's last-time event only in Speed
 * flight style. A successful score upload fills in the three tier times and opens the ranking for
 * the current scene; a failed upload reveals the network error text. Show requests a pause from
 * TimeScaleManager and tweens with SetUpdate(true) so the animation runs while time is scaled.
 * Hide releases that pause and restarts the game; it is reached from the button, Escape and
 * GameManager.onRestart.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;

public class ScoreView : MonoBehaviour
{
    [Serializable]
    public class MedalData
    {
        public int Seconds;
        public Sprite Sprite;
    }

    [Serializable]
    public class SceneMedalData
    {
        public int SceneIndex;
        public List<MedalData> MedalDataList = new();
    }

    public List<SceneMedalData> SceneMedalDataList = new();

    public bool IsShow
    {
        get { return _isShow; }
    }

    private bool _isAnimating = false;
    private float Duration = 0.3f;
    private GameController GameController => MonoSingleton<GameController>.Instance;
    private bool _isShow;

    public CanvasGroup canvasGroup;
    public Button hideBtn;
    public Transform content;
    public Text ScoreText;
    public Text NetErrText;
    public Image MedalImage;

    [SerializeField] RankingView _rankingView;

    public Text goldTimeText;
    public Text silverTimeText;
    public Text bronzeTimeText;

    void Start()
    {
        if (MonoSingleton<GameManager>.Instance.flightStyle == FlightStyle.Speed)
            GameController.onLastTimeChange += UpdateLastTime;
        hideBtn.onClick.AddListener(Hide);
        Hide();
        GameManager.onRestart += Hide;
        _rankingView.Init();
        GameController.onUploadScore += () =>
        {
            var dataList = SceneMedalDataList.Find(v => v.SceneIndex == MonoSingleton<GameManager>.Instance.sceneIndex);
            // Indices 0 to 2 are read as gold, silver and bronze, so the current scene needs an
            // entry holding at least three tiers.
            goldTimeText.text = TimeUtil.ConvertTime(dataList.MedalDataList[0].Seconds);
            silverTimeText.text = TimeUtil.ConvertTime(dataList.MedalDataList[1].Seconds);
            bronzeTimeText.text = TimeUtil.ConvertTime(dataList.MedalDataList[2].Seconds);
            _rankingView.Show(true, MonoSingleton<GameManager>.Instance.sceneIndex);
        };
        GameController.onUploadScoreErr += () => { NetErrText.gameObject.SetActive(true); };
    }

    private void UpdateLastTime(float seconds)
    {
        Show();
        var dataList = SceneMedalDataList.Find(v => v.SceneIndex == MonoSingleton<GameManager>.Instance.sceneIndex);
        ScoreText.text = TimeUtil.ConvertTime(seconds);
        // If no entry matches the scene, the time is still shown but the medal image keeps its
        // previous sprite.
        if (dataList != null)
        {
            foreach (var medalData in dataList.MedalDataList)
            {
                // First tier whose limit the time meets wins: with limits 60, 90, 120 and a 75 s
                // run, the 90 s sprite is used.
                if (seconds <= medalData.Seconds)
                {
                    MedalImage.sprite = medalData.Sprite;
                    break;
                }
            }
        }
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored while a show or hide tween is running.
            if (_isAnimating) return;
            if (_isShow)
            {
                Hide();
            }
        }
    }

    public void Show()
    {
        MonoSingleton<TimeScaleManager>.Instance.RequestPause("");
        _isAnimating = true;
        _isShow = true;
        canvasGroup.Show();
        // Alpha and scale are reset after enabling so every Show tweens from transparent and
        // double size.
        canvasGroup.alpha = 0;
        content.localScale = Vector3.one * 2f;
        canvasGroup.DOFade(1f, Duration).SetUpdate(true);
        content.DOScale(Vector3.one, Duration).SetEase(Ease.OutBounce).SetUpdate(true).OnComplete(() => { _isAnimating = false; });
    }

    public void Hide()
    {
        // This guard means repeated calls from the button, Escape or the restart event release the
        // pause and restart only once per Show.
        if (!_isShow) return;
        _rankingView.Show(false);
        NetErrText.gameObject.SetActive(false);
        MonoSingleton<TimeScaleManager>.Instance.ReleasePause();
        MonoSingleton<GameController>.Instance.OnRestart();
        _isAnimating = true;
        _isShow = false;
        canvasGroup.DOFade(0f, Duration).SetUpdate(true);
        content.DOScale(Vector3.one * 2f, Duration).SetEase(Ease.InBounce).SetUpdate(true).OnComplete(() =>
        {
            // The canvas group is switched off only after the fade-out completes, so the panel
            // stays visible during the tween.
            canvasGroup.Show(false);
            _isAnimating = false;
        });
    }
}
