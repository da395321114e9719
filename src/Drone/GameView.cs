/*
 * Drives the in-flight HUD. Start wires the back button, the camera-angle slider and
 * GameController's time events, fills the time labels once, then slides the panels in. Each Update
 * refreshes the battery, height, velocity, model and horizon readouts from GameController and the
 * camera input. In Speed style it also moves a marker toward the next pass position. Each
 * LateUpdate copies the stick axes from DeviceInputController onto the two on-screen joystick
 * handles. _isShowHLine is read from CacheManager at start and read again whenever GameManager
 * raises onConfigSave, so the horizon line follows saved settings without reloading the view.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class GameView : UIView
    {
        private GameManager GameManager => GameManager.Instance;
        private GameController GameController => GameController.Instance;

        /// <summary>
        /// Inset, in this view's local units, that keeps the alert marker away from the screen
        /// edges; see UpdateAlertPos.
        /// </summary>
        private const float AleftBorder = 20f;
        /// <summary>
        /// These two vectors are reused each LateUpdate to pass the stick axes to the handles.
        /// </summary>
        private Vector2 _leftMove  = Vector2.zero;
        private Vector2 _rightMove = Vector2.zero;

        /// <summary>
        /// Cached horizon-line setting; UpdateInfo shows hLine only while this is true.
        /// </summary>
        private bool _isShowHLine = false;

        private CameraInputController _cameraInput;
        private DeviceInputController _deviceInput;

        public Joystick leftJoystick;
        public Joystick rightJoystick;
        public BackAlertView backAlertView;
        public AlertPointView alertPointView;

        [Header("Times")]
        public GameObject timesContainer;
        public Text optimalTimeLabel;
        public Text lastTimeLabel;
        public Text currentTimeLabel;

        [Header("Infos")]
        public Text batteryLevelLabel;
        public Text heightLabel;
        public Text velocityLabel;
        public Text modelLabel;
        public HorizontalLine hLine;

        public float CameraAngle
        {
            // Splits the signed angle across two one-sided sliders. A value of 15 sets top to 15
            // and bottom to 0, and -30 sets top to 0 and bottom to 30. The label shows the
            // negated, rounded value, so 15 reads "-15".
            set
            {
                if (value > 0)
                {
                    topSlider.value    = value;
                    bottomSlider.value = 0;
                }
                else if (value < 0)
                {
                    topSlider.value    = 0;
                    bottomSlider.value = -value;
                }
                else
                {
                    topSlider.value    = 0;
                    bottomSlider.value = 0;
                }

                // Set without notification so refreshing the display does not raise onValueChanged
                // and feed the value back into OnCmaAngleInput as tilt input.
                slider.SetValueWithoutNotify(value);
                valueLabel.text = $"{Mathf.RoundToInt(-value)}";
            }
        }

        [Header("Animation")]
        public RectTransform fpsTrans;
        public RectTransform timesTrans;
        public RectTransform bottomTrans;
        public CanvasGroup   canvasGroup;

        [Header("Bottom")]
        public Button backBtn;

        [Header("CameraAngle")]
        public Slider topSlider;
        public Slider bottomSlider;
        public Slider slider;
        public Text   valueLabel;

        protected override void Start()
        {
            base.Start();

            GameManager.onConfigSave += SetupConfig;
            _deviceInput             =  FindFirstObjectByType<DeviceInputController>();
            _cameraInput             =  FindFirstObjectByType<CameraInputController>();
            _isShowHLine             =  CacheManager.GetHLineDisplay();
            backBtn.onClick.AddListener(OnBack);
            slider.onValueChanged.AddListener(OnCmaAngleInput);
            // The alert marker and lap times apply only to the Speed flight style, so both stay
            // hidden otherwise.
            alertPointView.gameObject.SetActive(GameManager.flightStyle == FlightStyle.Speed);
            timesContainer.SetActive(GameManager.flightStyle       == FlightStyle.Speed);

            Debug.LogWarning(MonoSingleton<GameManager>.Instance.flightStyle);

            GameController.onOptimalTimeChange += UpdateOptimalTime;
            GameController.onLastTimeChange    += UpdateLastTime;
            GameController.onCurrentTimeChange += UpdateCurrentTime;


            // The events report only later changes, so the current values are pushed once here to
            // fill the labels immediately.
            UpdateOptimalTime(GameController.OptimalTime);
            UpdateLastTime(GameController.LastTime);
            UpdateCurrentTime(GameController.CurrentTime);

            // Fills the readouts before the slide-in starts, so the panels do not appear with
            // empty values.
            UpdateInfo();
            Show();
        }

        protected override void OnDestroy()
        {
            // Detaches from GameManager so it no longer calls SetupConfig on this destroyed view.
            GameManager.onConfigSave -= SetupConfig;
        }

        private void SetupConfig()
        {
            _isShowHLine = CacheManager.GetHLineDisplay();
        }

        /// <summary>
        /// Turns a slider value into a relative tilt by taking the difference from the camera's
        /// current CmaOffset, so a slider value of 20 with an offset of 15 sends 5. The pointer
        /// check limits this to changes made while the mouse button is down or a finger is on the
        /// screen.
        /// </summary>
        private void OnCmaAngleInput(float value)
        {
            if (Input.GetMouseButton(0) || Input.touchCount > 0)
            {
                var offset = value - _cameraInput.DroneCamera.CmaOffset;
                _cameraInput.TiltInput(offset);
            }
        }

        private void OnBack()
        {
            backAlertView.Show();
        }

        /// <summary>
        /// LateUpdate runs after every Update of the frame, so the handles reflect the axis values
        /// held at the end of this frame.
        /// </summary>
        private void LateUpdate()
        {
            _leftMove.x  = _deviceInput.LeftJoystickX;
            _leftMove.y  = _deviceInput.LeftJoystickY;
            _rightMove.x = _deviceInput.RightJoystickX;
            _rightMove.y = _deviceInput.RightJoystickY;

            leftJoystick.MoveJoystickHandle(_leftMove);
            rightJoystick.MoveJoystickHandle(_rightMove);
        }

        private void UpdateOptimalTime(float seconds)
        {
            optimalTimeLabel.text = TimeUtil.ConvertTime(seconds);
        }

        private void UpdateLastTime(float seconds)
        {
            lastTimeLabel.text = TimeUtil.ConvertTime(seconds);
        }

        private void UpdateCurrentTime(float seconds)
        {
            currentTimeLabel.text = TimeUtil.ConvertTime(seconds);
        }

        /// <summary>
        /// Returns early when no camera input was found. The horizon line is hidden first and shown
        /// again only when the setting is on, the drone type is not the general one and the camera
        /// is in third person. It therefore disappears in the same frame any of these conditions
        /// stops holding.
        /// </summary>
        private void UpdateInfo()
        {
            if (!_cameraInput) return;

            hLine.Hide();

            if (_isShowHLine
             && !GameManager.JudgeDroneTypeIsGeneral()
             && _cameraInput.DroneCamera.cameraMode == DroneCameraMode.ThirdPerson)
            {
                hLine.Show();
            }

            if (GameController == null) return;

            // Rounding differs per readout. Battery rounds up, so 12.1 shows 13, while height and
            // velocity round down, so 4.9 shows 4.
            CameraAngle              = _cameraInput.DroneCamera.CmaOffset;
            batteryLevelLabel.text = Mathf.CeilToInt(GameController.BatteryLevel).ToString();
            heightLabel.text       = Mathf.FloorToInt(GameController.PlayerHeight).ToString();
            velocityLabel.text     = Mathf.FloorToInt(GameController.PlayerVelocity).ToString();

            // The general drone type stops here, which leaves the model label and the horizon
            // angles untouched.
            if (GameManager.JudgeDroneTypeIsGeneral()) return;

            // With no current drone, the label is cleared to null rather than keeping the previous
            // model name.
            modelLabel.text = GameController.CurrentYeDrone == null ? null
                                  : GameController.CurrentYeDrone.flightConfig.ToString();

            if (GameController.CurrentYeDrone == null) return;

            // Roll and pitch come from the drone's world Euler angles. The up vector lets
            // HorizontalLine detect an inverted pitch reading.
            hLine.UpdateRollAngle(GameController.CurrentYeDrone.transform.eulerAngles.z);
            hLine.UpdatePitchAngle(GameController.CurrentYeDrone.transform.eulerAngles.x,
                GameController.CurrentYeDrone.transform.up);
        }

        private void Update()
        {
            UpdateInfo();
            UpdateAlertPos();
        }

        /// <summary>
        /// Positions the Speed-style marker, which shows the distance to the next pass position and
        /// stays inside the view's edges.
        /// </summary>
        private void UpdateAlertPos()
        {
            if (GameManager.flightStyle != FlightStyle.Speed)
            {
                return;
            }

            if (!GameController.TryGetCurrPassPosition(out var nextStar))
            {
                return;
            }

            var cam      = UnityEngine.Camera.main;
            // Distance is measured from the main camera, not from the drone, and is shown in whole
            // units.
            var distance = Vector3.Distance(nextStar, cam.transform.position);

            alertPointView.label.text = $"{Mathf.RoundToInt(distance)}";

            // WorldToScreenPoint puts pixel coordinates in x and y and the depth in front of the
            // camera in z.
            Vector3 screenPos = cam.WorldToScreenPoint(nextStar);

            Vector3 localPos     = rectTrans.InverseTransformPoint(screenPos);
            Vector2 halfSize     = rectTrans.rect.size * 0.5f;

            // A negative z means the target is behind the camera, where the projected x is
            // mirrored, so the marker is sent to the opposite side edge.
            if (localPos.z < 0)
            {
                localPos.x = localPos.x > 0 ? -halfSize.x : halfSize.x;
            }

            // Clamps to the rect inset by AleftBorder on each side. For a rect 1920 wide,
            // halfSize.x is 960, so x is held between -940 and 940.
            localPos.x = Mathf.Clamp(localPos.x, AleftBorder - halfSize.x, halfSize.x - AleftBorder);
            localPos.y = Mathf.Clamp(localPos.y, AleftBorder - halfSize.y, halfSize.y - AleftBorder);

            alertPointView.rectTrans.anchoredPosition = localPos;
        }

        /// <summary>
        /// Handles both drone rigs: the propeller list of a DroneController and the four rotor
        /// transforms of a YeDroneAnimation. Missing entries are skipped, and a player that has
        /// both components gets both toggled.
        /// </summary>
        public void SetPropellersVisible(bool visible)
        {
            var gc = MonoSingleton<GameController>.Instance;
            if (gc == null || gc.Player == null) return;

            var player = gc.Player;

            var drone = player.GetComponent<DroneController>();
            if (drone != null)
            {
                foreach (var prop in drone.propellers)
                {
                    if (prop != null) prop.SetActive(visible);
                }
            }

            var yeAnim = player.GetComponent<LeafDronePhysics.YeDroneAnimation>();
            if (yeAnim != null)
            {
                if (yeAnim.FrontLeft) yeAnim.FrontLeft.gameObject.SetActive(visible);
                if (yeAnim.FrontRight) yeAnim.FrontRight.gameObject.SetActive(visible);
                if (yeAnim.RearLeft) yeAnim.RearLeft.gameObject.SetActive(visible);
                if (yeAnim.RearRight) yeAnim.RearRight.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Sets IsShow directly instead of calling the base Show, then animates with DOTween.
        /// Showing moves the times panel right by 400 and the fps panel left by 400, raises the
        /// bottom bar by 200 and fades in over 0.5 seconds. The moves are relative to the current
        /// anchored positions, so a hide after a show returns the panels to where they began.
        /// </summary>
        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            base.IsShow = isShow;

            int width    = 400;
            int height   = 200;
            var duration = 0.5f;

            if (isShow)
            {
                timesTrans.DOAnchorPosX(timesTrans.anchoredPosition.x + width, duration);
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x - width,     duration);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y + height, duration);

                canvasGroup.DOFade(1f, duration);
            }
            else
            {
                timesTrans.DOAnchorPosX(timesTrans.anchoredPosition.x - width, duration);
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x + width,     duration);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y - height, duration);

                canvasGroup.DOFade(0f, duration);
            }
        }
    }
}
