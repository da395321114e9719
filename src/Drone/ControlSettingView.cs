/*
 * Runs a control-settings panel that lists the connected InControl devices in a dropdown, loads or
 * creates a DeviceConfig for the chosen device, and hands each of that config's bindings to an
 * InputBindingItem at a fixed list position. Show(true) slides the top and bottom bars in, fades
 * the panel in, and subscribes to InControl's device and update events. Show(false) reverses the
 * animation and unsubscribes. Choosing a device rebuilds one RawInputItem per device control, and
 * each InControl update refreshes their text and moves the two preview joysticks. Save persists
 * the current config through ConfigsManager, and Reset swaps it for a freshly created one.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using InControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class ControlSettingView : UIView
    {
        /// <summary>
        /// Options are built in the same order as InputManager.Devices, so a dropdown index is used
        /// directly as a device index.
        /// </summary>
        public Dropdown deviceDropdown;
        /// <summary>
        /// Opened when any binding item starts listening, switched to a success or failure result
        /// by the item callbacks, and closed whenever the device list is rebuilt.
        /// </summary>
        public RecognizeToast recognizeToast;
        public RectTransform topTrans;
        public RectTransform bottomTrans;
        public CanvasGroup canvasGroup;

        [Header("BindingItems")]
        public List<InputBindingItem> bindingItems;
        public List<CanvasGroup> iosCanvasGroups;

        [Header("RawInput")]
        public Joystick leftJoystick;
        public Joystick rightJoystick;
        public RawInputItem rawInputItemPrefab;
        public RectTransform rawInputContainer;
        /// <summary>
        /// Instances created by this view, one per control of the selected device; entry i shows
        /// control i. They are destroyed and the list is emptied on every device change.
        /// </summary>
        private List<RawInputItem> _rawInputItems = new List<RawInputItem>();

        [Header("Bottom")]
        public Button backBtn;
        public Button resetBtn;
        public Button saveBtn;

        /// <summary>
        /// Null while no device is selected; UpdateItems and OnReset return early in that case.
        /// </summary>
        private InputDevice _currInputDevice;
        /// <summary>
        /// Replaced as a whole on device change or reset, so binding items hold bindings from
        /// whichever config was current when SetupBindingItems last ran.
        /// </summary>
        [SerializeField] private DeviceConfig _currDeviceConfig;

        /// <summary>
        /// Listeners are added here and never removed, so this must run once per instance or each
        /// click and recognition event would be handled several times. IsShow starts false so that
        /// the first Show(true) gets past Show's guard.
        /// </summary>
        public override void Init()
        {
            base.Init();
            IsShow = false;

            backBtn.onClick.AddListener(OnBack);
            saveBtn.onClick.AddListener(OnSave);
            resetBtn.onClick.AddListener(OnReset);

            deviceDropdown.onValueChanged.AddListener(OnDeviceDropdownChanged);
            foreach (var value in this.bindingItems)
            {
                value.onRecognizeStart += OnRecognizeStart;
                value.onRecognizeSuccess += OnRecognizeSuccess;
                value.onRecognizeFailure += OnRecognizeFailure;
            }
        }

        private void OnRecognizeStart(InputBindingItem item)
        {
            recognizeToast.Show(true);
        }

        /// <summary>
        /// After an item captures a new input, another item whose binding now equals it is cleared,
        /// so one physical input drives a single action. If more than one item matches, only the
        /// last match in list order is cleared; the Debug warnings log every item on each success.
        /// </summary>
        private void OnRecognizeSuccess(InputBindingItem item)
        {
            recognizeToast.ShowSuccess();
            
            InputBindingItem repeatItem = null;
            foreach (var value in this.bindingItems)
            {
                Debug.LogWarning(value);
                Debug.LogWarning(this.bindingItems.IndexOf(value) + value.InputBinding.ToString());
                if (value != item)
                {
                    if (value.InputBinding.IsEqual(item.InputBinding))
                    {
                        repeatItem = value;
                    }
                }
            }

            if (repeatItem == null)
            {
                return;
            }
                        
            repeatItem.InputBinding.Reset();
            repeatItem.OnReset();
        }

        private void OnRecognizeFailure(InputBindingItem item)
        {
            recognizeToast.ShowFailure();
        }
        
        /// <summary>
        /// The guard keeps event subscriptions balanced, because each subscribe in the show branch
        /// has exactly one unsubscribe in the hide branch. Offsets are relative to the current
        /// anchored positions: showing moves the top bar down 200 and the bottom bar up 200, and
        /// hiding undoes that. SetUpdate(true) runs the tweens on unscaled time, so they animate
        /// even with Time.timeScale at 0. canvasGroup.Show is applied only when the 0.3-second fade
        /// completes.
        /// </summary>
        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (IsShow == isShow)
            {
                return;
            }
            IsShow = isShow;
            
            var movePos = 200;
            var duration = 0.3f;
            var topPos = topTrans.anchoredPosition;
            var bottomPos = bottomTrans.anchoredPosition;
            if (isShow)
            {
                topTrans.DOAnchorPosY(topPos.y - movePos, duration).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y + movePos, duration).SetUpdate(true);
                canvasGroup.DOFade(1, 0.3f).SetUpdate(true).OnComplete(() => { canvasGroup.Show(); });

                InputManager.OnDeviceDetached += OnDeviceDetached;
                InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
                InputManager.OnUpdate += HandleInputUpdate;

                // Fills the dropdown and selects a device as soon as the panel opens, rather than
                // waiting for a device event.
                OnDeviceChange();
            }
            else
            {
                topTrans.DOAnchorPosY(topPos.y + movePos, duration).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y - movePos, duration).SetUpdate(true);
                canvasGroup.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() => { canvasGroup.Show(false); });

                InputManager.OnDeviceDetached -= OnDeviceDetached;
                InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
                InputManager.OnUpdate -= HandleInputUpdate;
            }
        }

        /// <summary>
        /// Rebuilds the dropdown from InputManager.Devices and selects the last device whose Meta
        /// contains "360", or index 0 if none does. For three devices where only the second Meta
        /// contains "360", index 1 is chosen. With no devices the dropdown is emptied and nothing
        /// else is reset. OnDeviceDropdownChanged is called directly because SetValueWithoutNotify
        /// does not raise onValueChanged.
        /// </summary>
        private void OnDeviceChange()
        {
            ClearDeviceDropdown();

            if (InputManager.Devices == null || InputManager.Devices.Count == 0)
            {
                return;
            }

            var optionDatas = new List<Dropdown.OptionData>();
            var deviceCount = InputManager.Devices.Count;
            var index = 0;
            for (var i = 0; i < deviceCount; i++)
            {
                var inputDevice = InputManager.Devices[i];
                var option = new Dropdown.OptionData();
                option.text = inputDevice.Meta;
                if (option.text.Contains("360"))
                {
                    index = i;
                }
                optionDatas.Add(option);
            }
            
            recognizeToast.Show(false);

            deviceDropdown.options = optionDatas;
            deviceDropdown.SetValueWithoutNotify(index);
            OnDeviceDropdownChanged(index);
        }

        /// <summary>
        /// Gives each unbound keyboard shortcut a default of Q, E, R, UpArrow, DownArrow or A. The
        /// default is skipped when that key is already bound to one of these six actions, so no
        /// duplicate is created. For example, if viewKeySwitch is None and fpvModeKeySwitch already
        /// holds Q, viewKeySwitch stays None. The passed config is changed in place, and index -1
        /// marks a keyboard binding, as recognition does.
        /// </summary>
        public void DefaultUpdateConfig(DeviceConfig _deviceConfig)
        {
            if (_deviceConfig == null)
            {
                return;
            }
            
            // Collected from the values before any default is assigned, so the checks below
            // compare against the user's own bindings only.
            var keys = new List<KeyCode>();
            if (_deviceConfig.viewKeySwitch.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.viewKeySwitch.keyCode);
            }
            if (_deviceConfig.fpvModeKeySwitch.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.fpvModeKeySwitch.keyCode);
            }

            if (_deviceConfig.resetKeyPos.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.resetKeyPos.keyCode);
            }
            
            if (_deviceConfig.cameraUp.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.cameraUp.keyCode);
            }
            
            if (_deviceConfig.cameraDown.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.cameraDown.keyCode);
            }
            
            if (_deviceConfig.screenCaptureKey.keyCode != KeyCode.None)
            {
                keys.Add(_deviceConfig.screenCaptureKey.keyCode);
            }

            if (_deviceConfig.viewKeySwitch.keyCode == KeyCode.None && !keys.Contains(KeyCode.Q))
            {
                _deviceConfig.viewKeySwitch.keyCode = KeyCode.Q;
                _deviceConfig.viewKeySwitch.index = -1;
                _deviceConfig.viewKeySwitch.inputType = InputType.Keyboard;
                _deviceConfig.viewKeySwitch.name = KeyCode.Q.ToString();
            }
            
            if (_deviceConfig.fpvModeKeySwitch.keyCode == KeyCode.None && !keys.Contains(KeyCode.E))
            {
                _deviceConfig.fpvModeKeySwitch.keyCode = KeyCode.E;
                _deviceConfig.fpvModeKeySwitch.index = -1;
                _deviceConfig.fpvModeKeySwitch.inputType = InputType.Keyboard;
                _deviceConfig.fpvModeKeySwitch.name = KeyCode.E.ToString();
            }
            
            if (_deviceConfig.resetKeyPos.keyCode == KeyCode.None && !keys.Contains(KeyCode.R))
            {
                _deviceConfig.resetKeyPos.keyCode = KeyCode.R;
                _deviceConfig.resetKeyPos.index = -1;
                _deviceConfig.resetKeyPos.inputType = InputType.Keyboard;
                _deviceConfig.resetKeyPos.name = KeyCode.R.ToString();
            }

            if (_deviceConfig.cameraUp.keyCode == KeyCode.None && !keys.Contains(KeyCode.UpArrow))
            {
                _deviceConfig.cameraUp.keyCode = KeyCode.UpArrow;
                _deviceConfig.cameraUp.index = -1;
                _deviceConfig.cameraUp.inputType = InputType.Keyboard;
                _deviceConfig.cameraUp.name = KeyCode.UpArrow.ToString();
            }
            
            if (_deviceConfig.cameraDown.keyCode == KeyCode.None && !keys.Contains(KeyCode.DownArrow))
            {
                _deviceConfig.cameraDown.keyCode = KeyCode.DownArrow;
                _deviceConfig.cameraDown.index = -1;
                _deviceConfig.cameraDown.inputType = InputType.Keyboard;
                _deviceConfig.cameraDown.name = KeyCode.DownArrow.ToString();
            }
            
            if (_deviceConfig.screenCaptureKey.keyCode == KeyCode.None && !keys.Contains(KeyCode.A))
            {
                _deviceConfig.screenCaptureKey.keyCode = KeyCode.A;
                _deviceConfig.screenCaptureKey.index = -1;
                _deviceConfig.screenCaptureKey.inputType = InputType.Keyboard;
                _deviceConfig.screenCaptureKey.name = KeyCode.A.ToString();
            }

        }

        /// <summary>
        /// Old state is cleared before the range check, so an index past the end of the device list
        /// leaves the panel empty with _currInputDevice null. A saved config is looked up by the
        /// device's Meta string, and a new one is created if none exists. It is then passed through
        /// EnsureDeviceConfig and the keyboard defaults before the items are bound.
        /// </summary>
        private void OnDeviceDropdownChanged(int index)
        {
            _currInputDevice = null;

            ResetBindingInputItems();
            ClearRawInputItems();

            if (InputManager.Devices == null || index >= InputManager.Devices.Count)
            {
                return;
            }

            _currInputDevice = InputManager.Devices[index];
            if (!ConfigsManager.TryLoadDeviceConfig(_currInputDevice.Meta, out _currDeviceConfig))
            {
                _currDeviceConfig = ConfigsManager.CreateDeviceConfig(_currInputDevice.Meta);
            }

            ConfigsManager.EnsureDeviceConfig(_currDeviceConfig);

            DefaultUpdateConfig(_currDeviceConfig);

            SetupBindingItems();

            var inputControls = _currInputDevice.Controls;
            foreach (var inputControl in inputControls)
            {
                var item = Instantiate(rawInputItemPrefab, rawInputContainer);
                _rawInputItems.Add(item);
            }
            // Raw items sit in two columns of 50-unit rows with 15-unit gaps. For 7 controls:
            // ceil(3.5) = 4 rows, and 4*50 + 3*15 = 245. Zero controls give 0 rows and a height of
            // -15.
            var rows = Mathf.CeilToInt(inputControls.Count * 0.5f);
            var height = rows * 50 + (rows - 1) * 15;
            rawInputContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            UpdateItems();
        }

        /// <summary>
        /// Indexes 0–3 are the stick axes, 4–7 the device switches and reset, 8–10 their keyboard
        /// counterparts, and 11–13 camera and capture keys. SetupBinding already calls UpdateItem,
        /// but with the item's previous inputDevice. The loop afterwards assigns the new device and
        /// refreshes again, so the values shown come from the selected device.
        /// </summary>
        private void SetupBindingItems()
        {
            bindingItems[0].SetupBinding(_currDeviceConfig.leftInputX);
            bindingItems[1].SetupBinding(_currDeviceConfig.leftInputY);
            bindingItems[2].SetupBinding(_currDeviceConfig.rightInputX);
            bindingItems[3].SetupBinding(_currDeviceConfig.rightInputY);

            bindingItems[4].SetupBinding(_currDeviceConfig.viewSwitch);
            bindingItems[5].SetupBinding(_currDeviceConfig.fpvModeSwitch);
            bindingItems[6].SetupBinding(_currDeviceConfig.motorSwitch);
            bindingItems[7].SetupBinding(_currDeviceConfig.resetPos);

            bindingItems[8].SetupBinding(_currDeviceConfig.viewKeySwitch);
            bindingItems[9].SetupBinding(_currDeviceConfig.fpvModeKeySwitch);
            bindingItems[10].SetupBinding(_currDeviceConfig.resetKeyPos);
            
            bindingItems[11].SetupBinding(_currDeviceConfig.cameraUp);
            bindingItems[12].SetupBinding(_currDeviceConfig.cameraDown);
            bindingItems[13].SetupBinding(_currDeviceConfig.screenCaptureKey);

            if (bindingItems.Count > 14)
            {
                bindingItems[14].SetupBinding(_currDeviceConfig.vrParamsKey);
            }

            foreach (var item in bindingItems)
            {
                item.inputDevice = _currInputDevice;
                item.UpdateItem();
            }
        }

        private void ClearDeviceDropdown()
        {
            // Clearing the option list does not redraw the caption, so its text is blanked too.
            deviceDropdown.options.Clear();
            deviceDropdown.captionText.text = null;
        }

        private void ClearRawInputItems()
        {
            for (var i = _rawInputItems.Count - 1; i >= 0; i--)
            {
                Destroy(_rawInputItems[i].gameObject);
            }

            _rawInputItems.Clear();

            rawInputContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        }

        /// <summary>
        /// Shows the control's handle in upper case and its RawValue, which is read before any
        /// binding-level processing.
        /// </summary>
        private void SetRawInputItem(RawInputItem item, InputControl control)
        {
            item.handle.text = control.Handle.ToUpper();
            item.value.text = control.RawValue.ToString();
        }

        private void OnDeviceDetached(InputDevice inputDevice)
        {
            OnDeviceChange();
        }

        /// <summary>
        /// Rebuilds only when the number of devices differs from the number of dropdown options. A
        /// change of active device within the same set keeps the user's current selection.
        /// </summary>
        private void OnActiveDeviceChanged(InputDevice inputDevice)
        {
            if (InputManager.Devices != null && deviceDropdown.options.Count == InputManager.Devices.Count)
            {
                return;
            }
            OnDeviceChange();
        }

        /// <summary>
        /// Runs on every InControl update while the panel is shown.
        /// </summary>
        private void HandleInputUpdate(ulong updateTick, float deltaTime)
        {
            UpdateItems();
        }

        /// <summary>
        /// Controls and raw items are paired by index, stopping at whichever list is shorter. The
        /// joystick previews take the values of binding items 0–3 as the X and Y of each stick.
        /// </summary>
        private void UpdateItems()
        {
            if (InputManager.Devices == null || _currInputDevice == null)
            {
                return;
            }

            var inputControls = _currInputDevice.Controls;
            for (var index = 0; index < inputControls.Count; index++)
            {
                var control = inputControls[index];
                if (index >= _rawInputItems.Count)
                {
                    break;
                }

                var item = _rawInputItems[index];
                SetRawInputItem(item, control);
            }

            leftJoystick.MoveJoystickHandle(new Vector2(bindingItems[0].Value, bindingItems[1].Value));
            rightJoystick.MoveJoystickHandle(new Vector2(bindingItems[2].Value, bindingItems[3].Value));
        }

        private void OnBack()
        {
            Show(false);
        }

        private void OnSave()
        {
            ConfigsManager.SaveDeviceConfig(_currDeviceConfig);
            ShowSave();
        }
        
        /// <summary>
        /// The label shows the translation of the saved key for 2000 ms and then goes back to the
        /// translation of the save key. This is async void, so nothing awaits it and exceptions are
        /// not returned to OnSave.
        /// </summary>
        private async void ShowSave()
        {
            StopAllCoroutines();
            saveBtn.GetComponentInChildren<Text>().text = LocalizationManager.GetTranslation("保存成功");
            await System.Threading.Tasks.Task.Delay(2000);
            saveBtn.GetComponentInChildren<Text>().text = LocalizationManager.GetTranslation("保存");
        }

        /// <summary>
        /// The loaded config is replaced in memory with a fresh CreateDeviceConfig result, and
        /// nothing is persisted until Save. Items are bound to the new bindings, and their
        /// displayed labels and the joysticks are then cleared.
        /// </summary>
        private void OnReset()
        {
            if (_currInputDevice == null)
            {
                return;
            }

            _currDeviceConfig = ConfigsManager.CreateDeviceConfig(_currInputDevice.Meta);

            SetupBindingItems();

            ResetBindingInputItems();
        }

        /// <summary>
        /// Resets only what the items display, their reverse toggle and recording state, and
        /// centres both preview joysticks. The bindings themselves are left unchanged.
        /// </summary>
        private void ResetBindingInputItems()
        {
            foreach (var item in bindingItems)
            {
                item.OnReset();
            }

            leftJoystick.MoveJoystickHandle(Vector2.zero);
            rightJoystick.MoveJoystickHandle(Vector2.zero);
        }

        /// <summary>
        /// Runs whenever this component is active, hidden or not. When the panel is already hidden,
        /// OnBack changes nothing.
        /// </summary>
        void Update()
        {
            if (Input.GetKey(KeyCode.Escape))
            {
                // Holding Escape calls this on every frame; Show's guard turns the repeats
                // into no-ops.
                OnBack();
            }
        }

    }
}
