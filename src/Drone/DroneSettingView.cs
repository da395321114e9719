/*
 * Drives the drone settings panel. It fills a set of ParamsInputItem fields from a DroneConfig,
 * lets the user restore any field, and writes the edited values back through ConfigsManager on
 * save. _droneConfig holds the config being edited, and every reset path ends in
 * OnReset(DroneConfig, ParamsInputItem), which maps one field to one config member. The config
 * dropdown chooses the active config key, and the difficulty dropdown chooses a preset. Saving
 * either stores the custom values under difficulty 0 or records only the chosen preset index. The
 * transmitter mode is read from and written to CacheManager, separately from the config.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class DroneSettingView : UIView
    {
        /// <summary>
        /// Slides down 200 units when shown and back up when hidden; bottomTrans moves the opposite
        /// way by the same amount.
        /// </summary>
        public RectTransform topTrans;
        public RectTransform bottomTrans;
        /// <summary>
        /// Fades between 0 and 1 in Show, and its Show extension is called only after the fade
        /// completes.
        /// </summary>
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Option text is used directly as ConfigsManager.CurrentSetDroneConfigKey, so option
        /// labels must match the config key names.
        /// </summary>
        public Dropdown configDropdown;
        /// <summary>
        /// Index 0 means custom values, and a non-zero index selects a preset loaded with
        /// LoadSetDroneConfig. It is made visible for config option 1 in Show and in the config
        /// listener, but for any non-zero option in Init.
        /// </summary>
        public Dropdown operativeDifficultyDropdown;

        [Header("Base")]
        public ParamsInputItem thrustInput;
        public ParamsInputItem massInput;
        public ParamsInputItem dragInput;
        public ParamsInputItem angularDragInput;
        public ParamsInputItem maxSpeedInput;

        [Header("Flight")]
        public ParamsInputItem proportionalGainInput;
        public ParamsInputItem exponentialGainInput;
        public ParamsInputItem pInput;
        public ParamsInputItem iInput;
        public ParamsInputItem dInput;
        /// <summary>
        /// This row is driven through its dropdown rather than its text field; the index is cast to
        /// YeTransmitterMode.
        /// </summary>
        public ParamsInputItem operatorInput;
        // 自平衡最大倾斜角度
        public ParamsInputItem selfLevelingMaxAngleInput;
        // 相机角度偏移
        public ParamsInputItem cmaOffsetInput;
        // 相机FOV
        public ParamsInputItem cmaFovInput;

        [Header("Operator Mode")]
        public UnityEngine.UI.Text leftH;
        public UnityEngine.UI.Text leftV;
        public UnityEngine.UI.Text rightH;
        public UnityEngine.UI.Text rightV;

        [Header("Bottom")]
        public UnityEngine.UI.Button backBtn;
        public UnityEngine.UI.Button resetBtn;
        public UnityEngine.UI.Button saveBtn;

        /// <summary>
        /// Deactivated in Init when GameManager.Instance.isEvreno is set; nothing here turns them
        /// back on.
        /// </summary>
        public List<GameObject> evrenoHideList = new List<GameObject>();

        /// <summary>
        /// Config being edited. It is set by Show(true) and by both dropdown listeners, and OnSave
        /// writes into this same instance before passing it to SaveDroneConfig.
        /// </summary>
        private DroneConfig _droneConfig;

        /// <summary>
        /// Syncs the config dropdown to the stored key before attaching its listener, so selecting
        /// the option here does not trigger a reload.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Starting from false lets the first Show(true) get past the early return in Show.
            IsShow = false;
            backBtn.onClick.AddListener(OnBack);
            saveBtn.onClick.AddListener(OnSave);
            resetBtn.onClick.AddListener(OnReset);
            if (GameManager.Instance.isEvreno)
            {
                evrenoHideList.ForEach(g =>
                {
                    g.SetActive(false);
                });
            }
            // Selects the option whose text equals the current key. If several match, the last one
            // wins; if none match, the dropdown keeps its value.
            for (int i = 0; i < configDropdown.options.Count; i++)
            {
                if(configDropdown.options[i].text == ConfigsManager.CurrentSetDroneConfigKey)
                {
                    configDropdown.value = i;
                }
            }
            // The reload must come before the resets, because OnReset(item) reads _droneConfig.
            configDropdown.onValueChanged.AddListener((v)=>
            {
                ConfigsManager.CurrentSetDroneConfigKey = configDropdown.options[v].text;
                _droneConfig = ConfigsManager.LoadDroneConfig();

                OnReset(thrustInput);
                OnReset(massInput);
                OnReset(dragInput);
                OnReset(angularDragInput);
                OnReset(maxSpeedInput);
                OnReset(proportionalGainInput);
                OnReset(exponentialGainInput);
                OnReset(pInput);
                OnReset(iInput);
                OnReset(dInput);
                OnReset(operatorInput);
                OnReset(selfLevelingMaxAngleInput);
                OnReset(cmaOffsetInput);
                OnReset(cmaFovInput);

                // Setting the difficulty value fires its listener when the index differs, which
                // reloads that preset and refills the fields a second time.
                operativeDifficultyDropdown.gameObject.SetActive(v == 1);
                operativeDifficultyDropdown.value = _droneConfig.ProfileIndex;
            });
            operativeDifficultyDropdown.gameObject.SetActive(configDropdown.value != 0);
            // Any selection, including index 0, replaces _droneConfig with LoadSetDroneConfig(v),
            // so unsaved edits are discarded.
            operativeDifficultyDropdown.onValueChanged.AddListener((v)=>
            {
                _droneConfig = ConfigsManager.LoadSetDroneConfig(v);

                OnReset(thrustInput);
                OnReset(massInput);
                OnReset(dragInput);
                OnReset(angularDragInput);
                OnReset(maxSpeedInput);
                OnReset(proportionalGainInput);
                OnReset(exponentialGainInput);
                OnReset(pInput);
                OnReset(iInput);
                OnReset(dInput);
                OnReset(operatorInput);
                OnReset(selfLevelingMaxAngleInput);
                OnReset(cmaOffsetInput);
                OnReset(cmaFovInput);
            });
            // Each row's own reset button restores only that row from _droneConfig. The panel-wide
            // resetBtn instead restores every row from the default config.
            thrustInput.onResetClick += OnReset;
            massInput.onResetClick += OnReset;
            dragInput.onResetClick += OnReset;
            angularDragInput.onResetClick += OnReset;
            maxSpeedInput.onResetClick += OnReset;

            proportionalGainInput.onResetClick += OnReset;
            exponentialGainInput.onResetClick += OnReset;
            selfLevelingMaxAngleInput.onResetClick += OnReset;
            pInput.onResetClick += OnReset;
            iInput.onResetClick += OnReset;
            dInput.onResetClick += OnReset;
            operatorInput.onResetClick += OnReset;
            cmaOffsetInput.onResetClick += OnReset;
            cmaFovInput.onResetClick += OnReset;

            // Changing the mode only relabels the sticks; the mode itself is stored on save.
            operatorInput.dropdown.onValueChanged.AddListener(OnOperatorModeChanged);
        }

        private void OnOperatorModeChanged(int index)
        {
            SetJoystickTexts((LeafDronePhysics.YeTransmitterMode)index);
        }

        /// <summary>
        /// Builds the default config for the current key with difficulty index 0 and shows it in
        /// every field. _droneConfig is left untouched until a save copies the field values into
        /// it.
        /// </summary>
        void OnReset()
        {
            var defaultDroneConfig = ConfigsManager.DefaultDroneConfig(ConfigsManager.GetDroneOrDifficultySetName(ConfigsManager.CurrentSetDroneConfigKey, 0));
            OnReset(defaultDroneConfig);
        }

        /// <summary>
        /// Refills every field from the given config without assigning _droneConfig.
        /// </summary>
        void OnReset(DroneConfig droneConfig)
        {
            OnReset(droneConfig, thrustInput);
            OnReset(droneConfig, maxSpeedInput);
            OnReset(droneConfig, massInput);
            OnReset(droneConfig, dragInput);
            OnReset(droneConfig, angularDragInput);
            OnReset(droneConfig, proportionalGainInput);
            OnReset(droneConfig, exponentialGainInput);
            OnReset(droneConfig, pInput);
            OnReset(droneConfig, iInput);
            OnReset(droneConfig, dInput);
            OnReset(droneConfig, operatorInput);
            OnReset(droneConfig, selfLevelingMaxAngleInput);
            OnReset(droneConfig, cmaOffsetInput);
            OnReset(droneConfig, cmaFovInput);
        }

        /// <summary>
        /// Restores one field from _droneConfig, the config last loaded or saved.
        /// </summary>
        void OnReset(ParamsInputItem item)
        {
            OnReset(_droneConfig, item);
        }

        /// <summary>
        /// Chooses the config member by comparing the row reference; a row not listed is left
        /// unchanged.
        /// </summary>
        void OnReset(DroneConfig droneConfig, ParamsInputItem item)
        {
            if (item == thrustInput)
            {
                item.InputValue = droneConfig.physicsConfig.thrust;
            }
            else if (item == maxSpeedInput)
            {
                item.InputValue = droneConfig.physicsConfig.maxSpeed;
            }
            else if (item == massInput)
            {
                item.InputValue = droneConfig.physicsConfig.mass;
            }
            else if (item == dragInput)
            {
                item.InputValue = droneConfig.physicsConfig.drag;
            }
            else if (item == angularDragInput)
            {
                item.InputValue = droneConfig.physicsConfig.angularDrag;
            }
            else if (item == proportionalGainInput)
            {
                item.InputValue = droneConfig.ratesConfig.proportionalGain;
            }
            else if (item == exponentialGainInput)
            {
                item.InputValue = droneConfig.ratesConfig.exponentialGain;
            }
            else if (item == pInput)
            {
                item.InputValue = droneConfig.physicsConfig.p;
            }
            else if (item == iInput)
            {
                item.InputValue = droneConfig.physicsConfig.i;
            }
            else if (item == dInput)
            {
                item.InputValue = droneConfig.physicsConfig.d;
            }
            else if (item == operatorInput)
            {
                // The operator row ignores droneConfig and reads the cached transmitter mode.
                // SetValueWithoutNotify keeps OnOperatorModeChanged from firing, so the labels are
                // set explicitly on the next line.
                item.dropdown.SetValueWithoutNotify(CacheManager.GetTransmitterMode());
                SetJoystickTexts((LeafDronePhysics.YeTransmitterMode)CacheManager.GetTransmitterMode());
            }
            else if (item == selfLevelingMaxAngleInput)
            {
                item.InputValue = droneConfig.ratesConfig.maxAngle;
            }
            else if (item == cmaOffsetInput)
            {
                // The camera offset is shown with its sign flipped, and OnSave negates it back;
                // for example, a stored -5 displays as 5.000.
                item.InputValue = -droneConfig.cmaOffset;
            }
            else if (item == cmaFovInput)
            {
                item.InputValue = droneConfig.cmaFov;
            }
        }

        /// <summary>
        /// Looks up localized axis names and assigns them to the four stick labels by mode. For
        /// example, Mode2 puts yaw and throttle on the left stick and roll and pitch on the right.
        /// A mode outside the four cases leaves the labels unchanged.
        /// </summary>
        private void SetJoystickTexts(LeafDronePhysics.YeTransmitterMode mode)
        {
            var yaw = I2.Loc.LocalizationManager.GetTranslation("偏航");
            var pitch = I2.Loc.LocalizationManager.GetTranslation("俯仰");
            var throttle = I2.Loc.LocalizationManager.GetTranslation("油门");
            var roll = I2.Loc.LocalizationManager.GetTranslation("翻滚");
            switch (mode)
            {
                case LeafDronePhysics.YeTransmitterMode.Mode1:
                    leftH.text = yaw;
                    leftV.text = pitch;
                    rightH.text = roll;
                    rightV.text = throttle;
                    break;
                case LeafDronePhysics.YeTransmitterMode.Mode2:
                    leftH.text = yaw;
                    leftV.text = throttle;
                    rightH.text = roll;
                    rightV.text = pitch;
                    break;
                case LeafDronePhysics.YeTransmitterMode.Mode3:
                    leftH.text = roll;
                    leftV.text = pitch;
                    rightH.text = yaw;
                    rightV.text = throttle;
                    break;
                case LeafDronePhysics.YeTransmitterMode.Mode4:
                    leftH.text = roll;
                    leftV.text = throttle;
                    rightH.text = yaw;
                    rightV.text = pitch;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies every field into _droneConfig, then chooses what to persist based on the
        /// difficulty dropdown.
        /// </summary>
        void OnSave()
        {
            _droneConfig.physicsConfig.thrust = thrustInput.InputValue;
            _droneConfig.physicsConfig.maxSpeed = maxSpeedInput.InputValue;
            _droneConfig.physicsConfig.mass = massInput.InputValue;
            _droneConfig.physicsConfig.drag = dragInput.InputValue;
            _droneConfig.physicsConfig.angularDrag = angularDragInput.InputValue;
            _droneConfig.physicsConfig.p = pInput.InputValue;
            _droneConfig.physicsConfig.i = iInput.InputValue;
            _droneConfig.physicsConfig.d = dInput.InputValue;

            // The mode goes into the config and also into CacheManager below; OnReset reads it
            // back from CacheManager.
            _droneConfig.ratesConfig.mode = (LeafDronePhysics.YeTransmitterMode)operatorInput.dropdown.value;
            _droneConfig.ratesConfig.proportionalGain = proportionalGainInput.InputValue;
            _droneConfig.ratesConfig.exponentialGain = exponentialGainInput.InputValue;
            _droneConfig.ratesConfig.maxAngle = selfLevelingMaxAngleInput.InputValue;
            _droneConfig.cmaOffset = -cmaOffsetInput.InputValue;
            _droneConfig.cmaFov = cmaFovInput.InputValue;

            CacheManager.SetTransmitterMode(operatorInput.dropdown.value);
            // A preset is selected but the edited values differ from it, so they are saved as
            // custom with difficulty 0. Setting the dropdown to 0 then fires its listener, which
            // reloads the config for index 0 and refills the fields.
            if (operativeDifficultyDropdown.value != 0 &&
                ConfigsManager.LoadSetDroneConfig(operativeDifficultyDropdown.value).IsChange(_droneConfig))
            {
                Debug.LogWarning(ConfigsManager.CurrentSetDroneConfigKey);
                ConfigsManager.SaveDroneSetDifficulty(ConfigsManager.CurrentSetDroneConfigKey, 0);
                ConfigsManager.SaveDroneConfig(_droneConfig);
                operativeDifficultyDropdown.value = 0;
            }
            else if (operativeDifficultyDropdown.value == 0)
            {
                // In custom mode, difficulty 0 and the full config are both stored.
                ConfigsManager.SaveDroneSetDifficulty(ConfigsManager.CurrentSetDroneConfigKey, 0);
                ConfigsManager.SaveDroneConfig(_droneConfig);
            }
            else
            {
                // The preset is selected and unchanged, so only its index is stored and the config
                // itself is not saved.
                ConfigsManager.SaveDroneSetDifficulty(ConfigsManager.CurrentSetDroneConfigKey, operativeDifficultyDropdown.value);
            }
            ShowSave();
        }

        /// <summary>
        /// Replaces the save button text with the localized success message for 2000 ms, then
        /// restores the normal label.
        /// </summary>
        async void ShowSave()
        {
            StopAllCoroutines();
            saveBtn.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("保存成功");
            await Task.Delay(2000);
            saveBtn.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("保存");
        }

        /// <summary>
        /// Returning early when already in the requested state keeps repeated calls from stacking
        /// tweens.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if(IsShow == isShow)
            {
                return;
            }
            IsShow = isShow;
            // Showing moves the top bar down 200 and the bottom bar up 200, and hiding reverses
            // this. SetUpdate(true) makes the tweens ignore Time.timeScale, so they still run
            // while paused.
            var topY = 200;
            var duration = 0.3f;
            var topPos = topTrans.anchoredPosition;
            var bottomPos = bottomTrans.anchoredPosition;
            if (isShow)
            {
                operativeDifficultyDropdown.gameObject.SetActive(configDropdown.value == 1);
                topTrans.DOAnchorPosY(topPos.y - topY, duration).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y + topY, duration).SetUpdate(true);
                canvasGroup.DOFade(1, 0.3f).SetUpdate(true)
                    .OnComplete(() => canvasGroup.Show());

                // Loads the config and the saved difficulty on every show, dropping unsaved edits.
                // The difficulty assignment may fire its listener and replace _droneConfig, and
                // the next line refills from whatever _droneConfig holds afterwards.
                _droneConfig = ConfigsManager.LoadDroneConfig();
                operativeDifficultyDropdown.value = ConfigsManager.GetDroneSetDifficulty();
                OnReset(_droneConfig);
            }
            else
            {
                topTrans.DOAnchorPosY(topPos.y + topY, duration).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y - topY, duration).SetUpdate(true);
                canvasGroup.DOFade(0, 0.3f).SetUpdate(true)
                    .OnComplete(() => canvasGroup.Show(false));
            }
        }

        void OnBack()
        {
            Show(false);
        }

        /// <summary>
        /// Polls Escape on every physics step. The early return in Show means that holding the key
        /// does not restart the hide tween.
        /// </summary>
        private void FixedUpdate()
        {
            if (Input.GetKey(KeyCode.Escape))
            {
                OnBack();
            }
        }
    }
}
