/*
 * Sets up and launches competition mode. Each Show(true) resets the drone selection to FPV5,
 * activates only the first drone model and shows the first scene sprite. It then slides the start
 * button and the content in opposite directions while fading the group. The start button writes
 * fixed competition settings into GameManager and loads the scene named by the first entry of
 * loadSceneNameList.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class CompetitionModeView : UIView
    {
        //------------------------------------------------------------------------------

        #region 参数与变量

        public Image bgImage;
        public LoadingView loadingView;

        public CustomButton startBtn;
        public CanvasGroup canvasGroup;


        public RectTransform contentTrans;
        public Sprite bgSprite;
        /// <summary>
        /// Each pair holds a name that is stored into GameManager.sceneName (Value1) and the scene
        /// to load (Value2); OnStartClick reads only entry 0.
        /// </summary>
        public List<DataPair<string, string>> loadSceneNameList = new List<DataPair<string, string>>();
        public List<GameObject> drones;
        public List<Sprite> sceneSprites;
        #endregion

        //------------------------------------------------------------------------------

        #region 方法

        public override void Init()
        {
            base.Init();
            IsShow = false;

            // The handler is attached with +=, so each call to Init adds another subscription to
            // OnStartClick.
            startBtn.onClick += OnStartClick;
        }

        private void ChangeBGImage(int sceneIndex)
        {
            // Indexes sceneSprites directly, so the list needs an entry at sceneIndex; Show passes
            // 0.
            bgImage.sprite = sceneSprites[sceneIndex];
        }

        private void OnDroneChange(int index)
        {
            // Activates the drone whose position equals index and deactivates the rest; an index
            // outside the list leaves every drone inactive.
            for (var i = 0; i < drones.Count; i++)
            {
                drones[i].SetActive(i == index);
            }
        }

        /// <summary>
        /// Refuses to load when the list is empty or entry 0 has no scene to load. In that case
        /// GameManager is left untouched.
        /// </summary>
        private void OnStartClick()
        {
            // 防空值保护
            if (loadSceneNameList.Count == 0 || string.IsNullOrEmpty(loadSceneNameList[0].Value2))
            {
                Debug.LogError($"[CompetitionModeView] loadSceneNameList 为空或首项场景名为空，转场中止。");
                return;
            }

            // 竞技模式默认值
            GameManager.Instance.sceneIndex = 6;
            // sceneIndex is fixed at 6, while sceneName comes from Value1 of entry 0; the scene
            // actually loaded is Value2.
            GameManager.Instance.sceneName = loadSceneNameList[0].Value1;
            GameManager.Instance.gameMode = GameMode.Competition;
            GameManager.Instance.flightStyle = FlightStyle.Speed;

            SceneLoader.Load(loadSceneNameList[0].Value2, loadingView);
        }

        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            // 显示时重置
            if (isShow)
            {
                // This reset runs before the same-state guard, so even a Show(true) on an already
                // visible view reselects FPV5, drone 0 and background 0.
                GameManager.Instance.droneType = DroneType.FPV5;
                OnDroneChange(0);
                // The config key is the enum's name, which keeps ConfigsManager's selection in
                // step with GameManager.droneType.
                ConfigsManager.SelectDroneConfigKey = DroneType.FPV5.ToString();
                ChangeBGImage(0);
            }
            if (IsShow == isShow) return;
            IsShow = isShow;

            var moveDistance = 200;
            var duration = 0.3f;

            // Offsets are taken from the anchored positions at call time. A show moves the button
            // up 200 and the content down 200 from wherever they are, and a hide moves them back
            // by 200.
            var startBtnTrans = startBtn.transform as RectTransform;
            var originalContentPos = contentTrans.anchoredPosition;
            var startbtnOriginalPos = startBtnTrans.anchoredPosition;

            if (isShow)
            {
                startBtnTrans.DOAnchorPosY(startbtnOriginalPos.y + moveDistance, duration);
                contentTrans.DOAnchorPosY(originalContentPos.y - moveDistance, duration);
                // These tweens have no SetUpdate(true), so they follow Time.timeScale.
                canvasGroup.DOFade(1, duration).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                startBtnTrans.DOAnchorPosY(startbtnOriginalPos.y - moveDistance, duration);
                contentTrans.DOAnchorPosY(originalContentPos.y + moveDistance, duration);
                canvasGroup.DOFade(0, duration).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }
        #endregion
        //------------------------------------------------------------------------------


       
    }
}
