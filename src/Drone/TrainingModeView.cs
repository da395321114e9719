/*
 * Sets up a training session, where one dropdown value selects the background sprite, the scene to
 * load and the stored GameManager.trainingSceneIndex. Showing the view forces the FPV drone type,
 * its model and config key, and refreshes the background. The start button records the training
 * mode and loads the scene mapped to the dropdown value.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace Drone
{
    public class TrainingModeView : JALSALOR.UIKit.UIView
    {
        public Image bgImage;
        public LoadingView loadingView;
        public JALSALOR.UIKit.CustomButton startBtn;
        public CanvasGroup canvasGroup;
        public Dropdown modeDropdown;
        public RectTransform contentTrans;
        public Sprite bgSprite;

        public List<GameObject> drones;
        public List<Sprite> sceneSprites;
        
        public List<DataPair<int, string>> loadSceneNameList = new List<DataPair<int, string>>();

        public override void Init()
        {
            base.Init();

            IsShow = false;

            modeDropdown.onValueChanged.AddListener(ChangeBGImage);

            startBtn.onClick += OnStartClick;

            // Restored without notification, so ChangeBGImage does not run here; Show sets the
            // background.
            modeDropdown.SetValueWithoutNotify(GameManager.Instance.trainingSceneIndex);
        }

        private void ChangeBGImage(int sceneIndex)
        {
            // The dropdown value is used directly as the sprite index, so sceneSprites needs an
            // entry for each option.
            bgImage.sprite = sceneSprites[sceneIndex];
        }


        private void OnDroneChange(int index)
        {
            for (int i = 0; i < drones.Count; i++)
            {
                drones[i].SetActive(i == index);
            }
        }

        private void OnStartClick()
        {
            // Saved before the scene lookup, so Init restores this choice next time even if
            // loading stops.
            GameManager.Instance.trainingSceneIndex = modeDropdown.value;
            GameManager.Instance.gameMode = GameMode.Training;


            DataPair<int, string> pair = loadSceneNameList.Find(v => v.Value1 == modeDropdown.value);
            if (pair == null || string.IsNullOrEmpty(pair.Value2))
            {
                Debug.LogError($"[TrainingModeView] loadSceneNameList 中找不到 modeDropdown.value={modeDropdown.value} 对应的场景名，转场中止。");
                return;
            }

            SceneLoader.Load(pair.Value2, loadingView);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (isShow)
            {
                // Applied on every Show(true), even when already shown, and the background follows
                // the current dropdown value.
                GameManager.Instance.droneType = DroneType.FPV;
                OnDroneChange(1);
				ConfigsManager.SelectDroneConfigKey = DroneType.FPV.ToString();
				ChangeBGImage(modeDropdown.value);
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
                // Button up 200 and content down 200 on show; hiding moves each back by the same
                // amount.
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
