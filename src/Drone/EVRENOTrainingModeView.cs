/*
 * Drives a setup screen where the player picks a scene, a drone, a run mode and a segmented-exam
 * difficulty before starting an EVRENO session. Dropdown listeners keep the preview in sync: the
 * scene choice picks the background sprite, the drone choice activates one drone object, and the
 * run mode decides which extra panel and whether the start button are shown. The start button
 * copies the selections into GameManager and loads the scene mapped in loadSceneNameList. Show
 * re-applies the preview and restores the saved run mode.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class EVRENOTrainingModeView : UIView
    {
        public Image bgImage;
        public LoadingView loadingView;

        public CustomButton startBtn;
        public RectTransform contentTrans;
        public CanvasGroup canvasGroup;

        [Header("Dropdowns")]
        public Dropdown sceneDropdown;

        public Dropdown droneDropdown;
        public Dropdown segmentedExaminationDropdown;

        public EVRENOMode evrenoMode = EVRENOMode.Examination;


        public List<Dropdown> sceneModeDropdownList;


        public List<Sprite> bgSpriteList;

        public List<DataPair<int, string>> loadSceneNameList = new List<DataPair<int, string>>();

        public List<GameObject> drones;


        public List<GameObject> DropdownPanel;
        public override void Init()
        {
            base.Init();
            IsShow = false;
            startBtn.onClick += OnStartClick;

            // 监听 "运行模式" 下拉框，控制对应面板的显示
            sceneModeDropdownList[1].onValueChanged.AddListener(v =>
            {
                // 运行模式为 3 时隐藏开始按钮
                startBtn.gameObject.SetActive(sceneModeDropdownList[1].value != 3);

                for (int i = 0; i < DropdownPanel.Count; i++)
                {
                    // A panel is shown only when its index equals the selected run mode and the
                    // view is in Examination mode; with value 1, only DropdownPanel[1] is visible.
                    DropdownPanel[i].gameObject.SetActive(v == i && evrenoMode == EVRENOMode.Examination);
                }
            });


            droneDropdown.onValueChanged.AddListener(v =>
            {
                // Dropdown option 0 activates drones[4] and option 1 activates drones[5]; every
                // other drone object is hidden.
                OnDroneChange(droneDropdown.value + 4);
            });
            // The value is set after the listener is attached, so restoring a different saved
            // index updates the drone preview at once. An unchanged value raises no event, and
            // Show covers that case by calling OnDroneChange itself.
            droneDropdown.value = GameManager.Instance.evrenoDroneIndex;



            sceneDropdown.onValueChanged.AddListener(v =>
            {
                ChangeBGImage();
            });
        }

        void ChangeBGImage()
        {
            // Needs one sprite per scene option, indexed by the option's position.
            bgImage.sprite = bgSpriteList[sceneDropdown.value];
        }

        void OnDroneChange(int index)
        {
            for (int i = 0; i < drones.Count; i++)
            {
                drones[i].SetActive(i == index);
            }
        }

        void OnStartClick()
        {
            GameManager.Instance.evreNoMode = evrenoMode;
            GameManager.Instance.gameMode = GameMode.EVRENO;
            // The dropdown index is cast straight to the enum, so the option order has to match
            // the enum's value order.
            GameManager.Instance.evreNoExaminationMode = (EVRENOExaminationMode)sceneModeDropdownList[1].value;
            GameManager.Instance.evrenoDroneIndex = droneDropdown.value;

            // 保存用户选择的分段考核难度分组
            GameManager.Instance.evreNoSegmentedExaminationIndex = segmentedExaminationDropdown
                ? segmentedExaminationDropdown.value
                : 0;

            // Looks up the entry whose Value1 equals the selected scene index. Without one, or
            // with an empty name, the value is logged and nothing loads, though GameManager
            // already holds the new selections.
            var sceneNameEntry = loadSceneNameList.Find(v => v.Value1 == sceneDropdown.value);

            if (sceneNameEntry == null || string.IsNullOrEmpty(sceneNameEntry.Value2))
            {
                Debug.LogError($"{sceneDropdown.value}");
                return;
            }

            SceneLoader.Load(sceneNameEntry.Value2, loadingView, 0f);
        }


        public void Show(bool isShow)
        {
            Show(isShow, null);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (isShow == true)
            {
                GameManager.Instance.droneType = DroneType.General;
                OnDroneChange(droneDropdown.value + 4);
                ConfigsManager.SelectDroneConfigKey = DroneType.General.ToString();
                ChangeBGImage();
            }

            // This runs before the IsShow guard, so even repeated or hiding calls reapply the
            // saved run mode. Setting the value fires the run-mode listener when the value
            // changes.
            switch (GameManager.Instance.evreNoMode)
            {
                case EVRENOMode.Examination:
                    sceneModeDropdownList[1].value = (int)GameManager.Instance.evreNoExaminationMode;
                    break;
            }

            if (IsShow == isShow)
            {
                return;
            }

            IsShow = isShow;

            var moveY = 200;
            var duration = 0.3f;
            var startSelectionBtn = startBtn.transform as RectTransform;
            var anchoredPosition = contentTrans.anchoredPosition;
            var startSelectionBtn_AnchoredPosition = startSelectionBtn.anchoredPosition;
            // Showing lifts the start button 200 units and lowers the content 200 units while
            // fading in; hiding reverses both.
            if (isShow)
            {
                startSelectionBtn.DOAnchorPosY(startSelectionBtn_AnchoredPosition.y + moveY, duration);
                contentTrans.DOAnchorPosY(anchoredPosition.y - moveY, duration);
                canvasGroup.DOFade(1, duration).OnComplete(() =>
                {
                    canvasGroup.Show(true);
                });
            }
            else
            {
                startSelectionBtn.DOAnchorPosY(startSelectionBtn_AnchoredPosition.y - moveY, duration);
                contentTrans.DOAnchorPosY(anchoredPosition.y + moveY, duration);
                canvasGroup.DOFade(0, duration).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }
    }
}
