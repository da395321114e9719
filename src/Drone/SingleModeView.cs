/*
 * Sets up a single-player race. The player picks a scene, drone and flight mode, and the view
 * previews the choice with a background image and drone model. The start button writes the choices
 * into GameManager and loads the matching scene. Init restores the scene and mode dropdowns from
 * GameManager without firing listeners, and Show reapplies the drone and background on every call
 * with true. loadSceneNameList maps a scene dropdown value to the scene name handed to
 * SceneLoader.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;
using Debug = UnityEngine.Debug;

namespace Drone
{
    public class SingleModeView : JALSALOR.UIKit.UIView
    {
        public Image bgImage;
        public LoadingView loadingView;
        public JALSALOR.UIKit.CustomButton startBtn;
        public RectTransform contentTrans;
        public CanvasGroup canvasGroup;

        [Header("Dropdowns")]
        public Dropdown sceneDropdown;

        public Dropdown droneDropdown;
        public Dropdown modeDropdown;

        public List<GameObject> drones;
        public List<Sprite> sceneSprites;
        
        public List<DataPair<int, string>> loadSceneNameList = new List<DataPair<int, string>>();

        public override void Init()
        {
            base.Init();

            IsShow = false;

            startBtn.onClick += OnStartClick;
            modeDropdown.onValueChanged.AddListener(OnFlightModeChange);
            droneDropdown.onValueChanged.AddListener(OnDroneChange);

            sceneDropdown.onValueChanged.AddListener(OnSceneChange);
            // SetValueWithoutNotify keeps OnSceneChange and OnFlightModeChange from running during
            // Init; Show sets the background later.
            sceneDropdown.SetValueWithoutNotify(GameManager.Instance.sceneIndex);
            modeDropdown.SetValueWithoutNotify((int)GameManager.Instance.flightStyle);
        }
        
        private string GetMapName(int sceneIndex) 
        {
            switch (sceneIndex)
            { 
                case 0:return "林间赛场";
                case 1: return "林间赛场2";
                case 2: return "城市建筑";
                case 3: return "山间村庄";
                case 4: return "室内穿越";
                case 5: return "火星基地";
                default: return "火星基地";
            }
        }

        private void OnSceneChange(int index)
        {
            ChangeBGImage(index, modeDropdown.value);
        }

        private void OnDroneChange(int index)
        {
            for (int i = 0; i < drones.Count; i++)
            {
                // Only the model at the selected position stays active; an index past the end of
                // the list hides every model.
                drones[i].SetActive(i == index);
            }

            GameManager.Instance.droneType = (DroneType)index;
            ConfigsManager.SelectDroneConfigKey = GameManager.Instance.droneType.ToString();
            // Resyncs the dropdown without notification, which matters when Show calls this with
            // the stored drone type.
            droneDropdown.SetValueWithoutNotify((int)GameManager.Instance.droneType);
        }

        private void OnFlightModeChange(int index)
        {
            ChangeBGImage(sceneDropdown.value, index);
        }
        
        /// <summary>
        /// sceneSprites holds two images per scene, one per flight mode: scene 2 with mode 1 reads
        /// index 2 * 2 + 1 = 5.
        /// </summary>
        private void ChangeBGImage(int sceneIndex, int index)
        {
	        // 根据当前索引确定偏移量
	        int spriteIndex = (sceneIndex * 2) + index;
	        
	        // 设置背景图片
	        bgImage.sprite = sceneSprites[spriteIndex];
        }

        // 场景赛点击开始
        private void OnStartClick()
        {
            GameManager gm = GameManager.Instance;
            gm.droneType = (DroneType)droneDropdown.value;
            ConfigsManager.SelectDroneConfigKey = gm.droneType.ToString();

            gm.flightStyle = (FlightStyle)modeDropdown.value;

            gm.gameMode = GameMode.Single;

            gm.sceneIndex = sceneDropdown.value;
            // sceneName is the display name from GetMapName, while the scene actually loaded comes
            // from loadSceneNameList.
            gm.sceneName = GetMapName(sceneDropdown.value);

            // GameManager is updated above before this lookup, so if the lookup fails and loading
            // stops, those choices stay stored.
            DataPair<int, string> pair = loadSceneNameList.Find(v => v.Value1 == sceneDropdown.value);
            if (pair == null || string.IsNullOrEmpty(pair.Value2))
            {
                Debug.LogError($"[SingleModeView] loadSceneNameList 中找不到 sceneDropdown.value={sceneDropdown.value} 对应的场景名，转场中止。");
                return;
            }

            SceneLoader.Load(pair.Value2, loadingView);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)  
        {
            if (isShow)
            {
                // Runs on every Show(true), before the IsShow guard, so an open view is also
                // refreshed.
                OnDroneChange((int)GameManager.Instance.droneType);

                ChangeBGImage(sceneDropdown.value, modeDropdown.value);
            }

            if (IsShow == isShow)
                return;

            IsShow = isShow;
            float moveOffset = 200;
            float duration = 0.3f;
            RectTransform btnTrans = startBtn.transform as RectTransform;
            Vector2 contentPos = contentTrans.anchoredPosition;
            Vector2 btnPos = btnTrans.anchoredPosition;

            if (isShow)
            {
                // The start button rises 200 while the content drops 200; hiding moves both back
                // by the same amounts.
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
