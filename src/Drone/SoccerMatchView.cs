/*
 * Sets up a soccer match. Showing the view fixes the drone type, the displayed model and the
 * config key, and sets one background. The start button stores the match mode and a free flight
 * style in GameManager and loads the scene mapped to the scene dropdown's value. The setup in Show
 * runs before the IsShow guard, so it repeats on every Show(true).
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;
using Debug = UnityEngine.Debug;

namespace Drone
{
    public class SoccerMatchView : JALSALOR.UIKit.UIView
    {
        public Image bgImage;
        public LoadingView loadingView;
        public JALSALOR.UIKit.CustomButton startBtn;
        public RectTransform contentTrans;
        public CanvasGroup canvasGroup;

        [Header("Dropdowns")]
        public Dropdown sceneDropdown;

        public Sprite bgSprite;

        public List<GameObject> drones;

        public List<DataPair<int, string>> loadSceneNameList = new List<DataPair<int, string>>();

        public override void Init()
        {
            base.Init();

            IsShow = false;

            startBtn.onClick += OnStartClick;
        }

        private void ChangeBGImage()
        {
            // If either reference is unassigned, the image keeps its current sprite.
            if (bgImage != null && bgSprite != null)
            {
                bgImage.sprite = bgSprite;
            }
        }

        private void OnDroneChange(int index)
        {
            for (int i = 0; i < drones.Count; i++)
            {
                drones[i].SetActive(i == index);
            }
        }

        // 足球赛点击开始
        private void OnStartClick()
        {
            GameManager gm = GameManager.Instance;

            gm.gameMode = GameMode.SoccerMatch;
            gm.flightStyle = FlightStyle.Free;

            // No listener is registered on sceneDropdown; only its value at click time is read.
            DataPair<int, string> pair = loadSceneNameList.Find(v => v.Value1 == sceneDropdown.value);
           
            if (pair == null || string.IsNullOrEmpty(pair.Value2))
            {
	            Debug.LogError($"[SoccerMatchView] loadSceneNameList 中找不到 sceneDropdown.value={sceneDropdown.value} " +
		            $"对应的场景名，转场中止。" +
	             $"请确认该场景已加入 Build Settings。");
		        return;
            }
            
            // 加载场景
            SceneLoader.Load(pair.Value2, loadingView);
        }

        public void Show(bool isShow)
        {
	        // Lets callers pass only the state, forwarding with no completion callback.
	        Show(isShow , null);
        }
        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (isShow)
            {
                GameManager.Instance.droneType = DroneType.FPVFootBall;
                
                // Type, model and key are set separately: type FPVFootBall, the model at position
                // 3, and a key named after DroneType.General.
                OnDroneChange(3);
                ConfigsManager.SelectDroneConfigKey = DroneType.General.ToString();

                ChangeBGImage();
            }

            if (IsShow == isShow)
            {
                return;
            }
                

            IsShow = isShow;
            float moveOffset = 200;
            float duration = 0.3f;
            RectTransform btnTrans = startBtn.transform as RectTransform;
            Vector2 contentPos = contentTrans.anchoredPosition;
            Vector2 btnPos = btnTrans.anchoredPosition;

            if (isShow)
            {
                // Button up 200 and content down 200 on show; hiding reverses both.
                btnTrans.DOAnchorPosY(btnPos.y + moveOffset, duration);
                contentTrans.DOAnchorPosY(contentPos.y - moveOffset, duration);
                canvasGroup.DOFade(1, duration).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                btnTrans.DOAnchorPosY(btnPos.y - moveOffset, duration);
                contentTrans.DOAnchorPosY(contentPos.y + moveOffset, duration);
                canvasGroup.DOFade(0, duration).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }

    }
}
