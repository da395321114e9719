/*
 * Drives a drone heads-up display on a UI canvas. Once Init supplies a camera and a root
 * transform, each Update samples telemetry from the drone transform and from physics raycasts into
 * the Current snapshot and the public properties. It then writes compass, speed, height, range and
 * coordinate text, smooths the zoom and reflects the camera pitch. LateUpdate follows by moving a
 * top-down mini-map camera over the drone and drawing screen-space boxes around recognition
 * targets that are visible and not occluded. UI elements are found by fixed child paths, and their
 * toggles and buttons call handlers that update state and keep the toggles in sync without
 * re-raising events. UnInit, which also runs on disable and destroy, reverses this setup, and Init
 * must be called again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DroneUI.ThermalVision
{
    /// <summary>
    /// 附加到 Canvas 根节点的单一 HUD 业务控制器。
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(130)]
    public sealed class DroneHudController : MonoBehaviour
    {
        /// <summary>
        /// Lower bound for the two telemetry hit buffers; OnValidate, ConfigureTelemetry and
        /// EnsureTelemetryBuffers all raise any smaller capacity to this value.
        /// </summary>
        private const int MinimumTelemetryBufferCapacity = 4;
        /// <summary>
        /// Squared-length cutoff for a vector projected onto a plane; below it the direction counts
        /// as degenerate, for example when the drone points straight up and has no horizontal
        /// forward to give a heading or roll reference.
        /// </summary>
        private const float HeadingProjectionThreshold = 0.000001f;
        /// <summary>
        /// Smallest width or height, in screen pixels after padding and clamping, that a
        /// recognition box may have; anything narrower or shorter is not drawn.
        /// </summary>
        private const float MinimumRecognitionScreenSize = 18f;
        /// <summary>
        /// Fraction of the bounds extents used to place the four side visibility samples, so those
        /// points sit inside the target rather than on its bounding-box faces.
        /// </summary>
        private const float RecognitionSampleInset = 0.7f;
        /// <summary>
        /// Extra length added to each visibility ray so that it reaches just past its sample point
        /// and can still hit the target's own surface there.
        /// </summary>
        private const float RecognitionRayEndTolerance = 0.02f;
        /// <summary>
        /// One centre sample plus one above, one below, one left and one right;
        /// IsRecognitionTargetVisible fills exactly these five slots.
        /// </summary>
        private const int RecognitionVisibilitySampleCount = 5;
        /// <summary>
        /// Fixed size of the occlusion hit buffer; a ray that crosses more colliders than this
        /// returns only this many hits.
        /// </summary>
        private const int RecognitionRaycastBufferSize = 16;
        /// <summary>
        /// Bearings in degrees matched by index to cardinalImages, which ResolveUi fills in the
        /// order NImage, SImage, WImage, EImage; this array and that name list must stay in step.
        /// </summary>
        private static readonly float[] CardinalBearings = { 0f, 180f, 270f, 90f };
        /// <summary>
        /// Compass labels indexed by 90-degree sector, so index 0 is shown for headings near 0,
        /// index 1 near 90, index 2 near 180 and index 3 near 270.
        /// </summary>
        private static readonly string[] ChineseCardinalNames = { "北", "东", "南", "西" };
        /// <summary>
        /// Uses the same sector indexing as ChineseCardinalNames and is read by HeadingCardinal.
        /// </summary>
        private static readonly string[] EnglishCardinalNames = { "N", "E", "S", "W" };
        /// <summary>
        /// Pitch presets in degrees. Their index order matches the three preset buttons and the
        /// ApplyCameraAngle0/45/90 handlers, and StepCameraAngle relies on the values being
        /// ascending.
        /// </summary>
        private static readonly float[] CameraAnglePresets = { 0f, 45f, 90f };
        /// <summary>
        /// Colour for the preset that matches the current pitch; UpdateCameraAngleSelection gives
        /// every other preset NormalCameraAngleColor.
        /// </summary>
        private static readonly Color SelectedCameraAngleColor = new Color(0.10f, 0.82f, 1f, 1f);
        private static readonly Color NormalCameraAngleColor = Color.white;

        /// <summary>
        /// Init or ConfigureTelemetry sets this camera. The zoom smoothing rewrites its field of
        /// view every frame, and its pitch relative to droneRoot drives the angle readout.
        /// </summary>
        [Header("运行时数据源")]
        [SerializeField]
        [InspectorName("无人机相机")]
        [Tooltip("用于中心点测距、目标识别和相机朝向计算的无人机相机。")]
        private Camera droneCamera;
        /// <summary>
        /// Its position, forward and up vectors feed the heading, speeds, home distance,
        /// coordinates, roll and mini-map; telemetry raycasts skip colliders in its hierarchy.
        /// </summary>
        [SerializeField]
        [InspectorName("无人机根物体")]
        [Tooltip("用于读取无人机位置、航向和速度的根节点。")]
        private Transform droneRoot;

        /// <summary>
        /// Init overwrites this with the drone camera, and ResolveSources falls back to droneCamera
        /// whenever the field is null.
        /// </summary>
        [Header("目标识别")]
        [SerializeField]
        [InspectorName("识别相机")]
        [Tooltip("用于投影目标边界并检测目标可见性的无人机相机。")]
        private Camera recognitionCamera;
        /// <summary>
        /// Not serialized; ResolveUi keeps a reference that is already set and otherwise looks the
        /// toggle up under TopMenuPanel.
        /// </summary>
        private Toggle recognitionToggle;

        /// <summary>
        /// When no render texture is assigned, this image's current texture supplies one, and its
        /// rect size scales the target marker's position.
        /// </summary>
        [Header("小地图")]
        [SerializeField]
        [InspectorName("小地图图像")]
        [Tooltip("必须直接指定的界面原始图像组件；用于显示小地图俯视相机的渲染纹理。")]
        private RawImage miniMapImage;
        /// <summary>
        /// CreateMiniMapCamera does nothing while this is null, so no mini-map camera exists until
        /// a render texture is assigned or found.
        /// </summary>
        [SerializeField]
        [InspectorName("小地图渲染纹理")]
        [Tooltip("接收小地图俯视相机画面的渲染纹理；未指定时使用小地图图像的当前纹理。")]
        private RenderTexture miniMapTexture;
        [SerializeField]
        [InspectorName("无人机标记")]
        [Tooltip("必须直接指定的小地图无人机图标；固定在小地图中心并随航向旋转。")]
        private Image miniMapDroneMarker;
        /// <summary>
        /// Shown only while target ranging is on and the centre ray has a hit.
        /// </summary>
        [SerializeField]
        [InspectorName("测距目标标记")]
        [Tooltip("必须直接指定的小地图目标图标；用于显示当前测距目标的位置。")]
        private Image miniMapTargetMarker;

        /// <summary>
        /// When false, SampleNow skips the centre raycast and reports no target; the measurement
        /// toggle switches it through SetTargetRangingEnabled.
        /// </summary>
        [Header("目标测距与定位")]
        [SerializeField]
        [InspectorName("启用目标测距")]
        [Tooltip("是否从相机画面中心发射射线测量目标距离。")]
        private bool targetRangingEnabled = true;
        [SerializeField]
        [InspectorName("目标图层")]
        [Tooltip("参与目标测距射线检测的物理图层。")]
        private LayerMask targetLayers = ~0;
        [SerializeField]
        [InspectorName("最大目标距离（米）")]
        [Tooltip("目标测距射线允许检测的最大距离，单位为米。")]
        [Min(0.1f)]
        private float maximumTargetDistance = 500f;

        [Header("离地高度")]
        [SerializeField]
        [InspectorName("地面图层")]
        [Tooltip("用于计算离地高度的地面物理图层。")]
        private LayerMask groundLayers = ~0;
        [SerializeField]
        [InspectorName("最大离地检测距离（米）")]
        [Tooltip("向下检测地面时允许的最大距离，单位为米。")]
        [Min(0.1f)]
        private float maximumAglDistance = 250f;

        /// <summary>
        /// Together with originLongitudeDegrees, this is the reference that
        /// WorldPositionToCoordinates offsets from; ConfigureGeoreference can replace both at
        /// runtime.
        /// </summary>
        [Header("地理坐标基准")]
        [SerializeField]
        [InspectorName("基准纬度（度）")]
        [Tooltip("世界坐标原点对应的地理纬度。")]
        private double originLatitudeDegrees = 24.8216d;
        [SerializeField]
        [InspectorName("基准经度（度）")]
        [Tooltip("世界坐标原点对应的地理经度。")]
        private double originLongitudeDegrees = 121.00999d;
        /// <summary>
        /// Added to the height above georeferenceWorldOrigin.y to turn world heights into
        /// mean-sea-level figures.
        /// </summary>
        [SerializeField]
        [InspectorName("世界零点海拔（米）")]
        [Tooltip("地理参考世界原点对应的平均海平面高度。")]
        private float worldZeroMeanSeaLevelMeters = 18f;
        /// <summary>
        /// Coordinates and sea-level heights are measured as offsets from this point, and its y
        /// value also stands in for ground height in the mini-map far plane when no ground hit
        /// exists.
        /// </summary>
        [SerializeField]
        [InspectorName("地理参考世界原点")]
        [Tooltip("进行世界坐标与经纬度换算时使用的场景原点。")]
        private Vector3 georeferenceWorldOrigin = Vector3.zero;

        /// <summary>
        /// Size of each telemetry hit array. A new value makes EnsureTelemetryBuffers reallocate
        /// both arrays on the next sample.
        /// </summary>
        [Header("遥测物理检测")]
        [SerializeField]
        [InspectorName("射线命中缓冲容量")]
        [Tooltip("无内存分配射线检测可保存的最大命中数量。场景碰撞体密集时可适当增大。")]
        [Min(MinimumTelemetryBufferCapacity)]
        private int telemetryHitBufferCapacity = 16;

        [SerializeField]
        [InspectorName("屏幕边距（像素）")]
        [Tooltip("识别框相对目标屏幕包围盒向外扩展的像素距离。")]
        [Min(0f)]
        private float recognitionScreenPadding = 6f;
        [SerializeField]
        [InspectorName("线条粗细（像素）")]
        [Tooltip("目标识别框的线条宽度。")]
        [Min(1f)]
        private float recognitionLineThickness = 2f;
        [SerializeField]
        [InspectorName("识别框颜色")]
        [Tooltip("目标识别框四条边线的显示颜色。")]
        private Color recognitionFrameColor = Color.white;
        /// <summary>
        /// Only colliders on these layers can block or confirm a target's line of sight; if no
        /// collider on these layers lies along a ray, that sample counts as visible.
        /// </summary>
        [SerializeField]
        [InspectorName("遮挡检测图层")]
        [Tooltip("参与目标视线遮挡检测的物理图层；墙体所在图层必须包含在内。")]
        private LayerMask recognitionOcclusionLayers = ~0;

        /// <summary>
        /// Used as the orthographic size, so the map shows this many metres from its centre to its
        /// top and bottom edges; it is also half the span used to place the target marker.
        /// </summary>
        [SerializeField]
        [InspectorName("可视半径（米）")]
        [Tooltip("小地图从中心到边缘覆盖的世界距离。")]
        [Min(2f)]
        private float miniMapViewRadiusMeters = 18f;
        [SerializeField]
        [InspectorName("相机高度（米）")]
        [Tooltip("小地图俯视相机位于无人机上方的高度。")]
        [Min(5f)]
        private float miniMapCameraHeightMeters = 40f;
        [SerializeField]
        [InspectorName("背景颜色")]
        [Tooltip("小地图相机未渲染到场景内容时显示的底色。")]
        private Color miniMapBackgroundColor = new Color(0.025f, 0.045f, 0.06f, 1f);

        [Header("变焦控制")]
        [SerializeField]
        [InspectorName("每格滚轮变焦角度")]
        [Tooltip("鼠标滚轮每个输入步长改变的无人机相机视野角度。")]
        [Range(1f, 20f)]
        private float zoomDegreesPerScrollStep = 5f;
        /// <summary>
        /// Lower clamp for the zoom target; for example, a captured start of 60 degrees with this
        /// at 15 allows up to 4.0X.
        /// </summary>
        [SerializeField]
        [InspectorName("最小视野角（度）")]
        [Tooltip("允许放大的最小无人机相机视野角；数值越小，变焦倍率越高。")]
        [Range(1f, 179f)]
        private float minimumFieldOfView = 15f;
        /// <summary>
        /// Only clamps the field of view captured at start-up; the zoom target never rises above
        /// that captured value.
        /// </summary>
        [SerializeField]
        [InspectorName("最大视野角（度）")]
        [Tooltip("用于限制初始无人机相机视野角；运行时缩小不会超过启动时记录的视野角。")]
        [Range(1f, 179f)]
        private float maximumFieldOfView = 75f;
        [SerializeField]
        [InspectorName("变焦平滑时间（秒）")]
        [Tooltip("无人机相机视野角过渡到目标变焦值所需的平滑时间。")]
        [Min(0.01f)]
        private float zoomSmoothTime = 0.08f;
        /// <summary>
        /// While false, ApplyZoomInput ignores all input, including mouse wheel steps, button taps
        /// and touch repeats.
        /// </summary>
        [SerializeField]
        [InspectorName("启用变焦")]
        [Tooltip("是否允许鼠标滚轮控制无人机相机变焦；运行时界面开关会同步修改此状态。")]
        private bool zoomEnabled = true;

        /// <summary>
        /// These thermal fields are pushed to ThermalVisionRendererFeature by
        /// ApplyThermalVisionSettings on initialisation, on each infrared toggle and after
        /// inspector edits.
        /// </summary>
        [Header("热成像设置")]
        [SerializeField]
        [InspectorName("效果强度")]
        [Tooltip("控制热成像效果与原始画面的混合强度。")]
        [Range(0f, 1f)]
        private float thermalEffectStrength = 1f;
        [SerializeField]
        [InspectorName("对比度")]
        [Tooltip("调整热成像画面的明暗对比。")]
        [Range(0.25f, 4f)]
        private float thermalContrast = 1f;
        [SerializeField]
        [InspectorName("亮度")]
        [Tooltip("整体提高或降低热成像画面亮度。")]
        [Range(-1f, 1f)]
        private float thermalBrightness;
        [SerializeField]
        [InspectorName("低温颜色")]
        [Tooltip("热度最低区域使用的颜色。")]
        private Color thermalMinColor = Color.blue;
        [SerializeField]
        [InspectorName("中温颜色")]
        [Tooltip("中等热度区域使用的过渡颜色。")]
        private Color thermalMidColor = Color.yellow;
        [SerializeField]
        [InspectorName("高温颜色")]
        [Tooltip("热度最高区域使用的颜色。")]
        private Color thermalMaxColor = Color.red;
        [SerializeField]
        [InspectorName("冷区增益")]
        [Tooltip("控制非目标冷区保留的原始亮度。")]
        [Range(0f, 1f)]
        private float thermalColdGain = 0.35f;
        [SerializeField]
        [InspectorName("热目标边缘亮度")]
        [Tooltip("控制热目标轮廓边缘的模拟亮度。")]
        [Range(0f, 1f)]
        private float thermalHotEdgeLuminance = 0.48f;
        [SerializeField]
        [InspectorName("热目标中心亮度")]
        [Tooltip("控制热目标中心区域的模拟亮度。")]
        [Range(0f, 2f)]
        private float thermalHotCenterLuminance = 0.98f;
        [SerializeField]
        [InspectorName("菲涅耳指数")]
        [Tooltip("控制热目标从中心到边缘的亮度衰减形态。")]
        [Range(0.05f, 8f)]
        private float thermalFresnelPower = 0.5f;

        [Header("相机预设角度")]
        [SerializeField]
        [InspectorName("向上切换键")]
        [Tooltip("切换到更小的相机下视预设角度。")]
        private KeyCode cameraAngleUpShortcut = KeyCode.UpArrow;
        [SerializeField]
        [InspectorName("向下切换键")]
        [Tooltip("切换到更大的相机下视预设角度。")]
        private KeyCode cameraAngleDownShortcut = KeyCode.DownArrow;

        [Header("指北针功能")]
        [SerializeField]
        [InspectorName("航向平滑时间（秒）")]
        [Tooltip("指北针旋转跟随无人机真实航向时的平滑时间。")]
        [Min(0.01f)]
        private float compassHeadingSmoothTime = 0.10f;

        /// <summary>
        /// Applied as negative raycastPadding on each selectable's target graphic, after
        /// GetTouchHitPadding trims it to fit layout-group spacing.
        /// </summary>
        [Header("触屏适配")]
        [SerializeField]
        [InspectorName("触控热区扩展（像素）")]
        [Tooltip("在不改变UI视觉尺寸的情况下，向外扩展按钮和开关的可触摸区域。")]
        [Min(0f)]
        private float touchHitPadding = 32f;
        [SerializeField]
        [InspectorName("变焦长按延迟（秒）")]
        [Tooltip("按住变焦加减按钮后，开始连续变焦前需要等待的时间。")]
        [Min(0.1f)]
        private float zoomTouchHoldDelay = 0.45f;
        [SerializeField]
        [InspectorName("变焦长按间隔（秒）")]
        [Tooltip("长按变焦加减按钮时，每次连续变焦之间的时间间隔。")]
        [Min(0.03f)]
        private float zoomTouchRepeatInterval = 0.12f;
        /// <summary>
        /// Converted to pixels with the screen DPI and applied to the EventSystem drag threshold by
        /// ApplyTouchEventSystemSettings.
        /// </summary>
        [SerializeField]
        [InspectorName("触控拖动阈值（毫米）")]
        [Tooltip("手指移动超过该距离后才判定为拖动，用于减少触屏误操作。")]
        [Min(0.5f)]
        private float touchDragThresholdMillimeters = 2f;

        /// <summary>
        /// True from the end of InitializeHud until the next UnInit.
        /// </summary>
        public bool IsInitialized => isInitialized;

        /// <summary>
        /// Raised with a preset pitch in degrees. This controller never rotates the camera itself,
        /// so a subscriber must apply the angle before the readout and highlight will follow it.
        /// </summary>
        public event Action<float> CameraAngleRequested;

        private Toggle measurementToggle;
        private Toggle infraredToggle;
        private Toggle zoomToggle;
        private Toggle compassToggle;
        private Button cameraAngleButton;
        private Button zoomButton;
        private Button zoomInButton;
        private Button zoomOutButton;
        private RectTransform zoomInButtonRect;
        private RectTransform zoomOutButtonRect;
        private GameObject measurementPanel;
        private GameObject compassPanel;
        private GameObject cameraAngleButtonPanel;
        private GameObject zoomButtonPanel;
        private GameObject situationMapPanel;
        private GameObject aim;
        private Image aimProgressImage;
        private Text measurementRangeText;
        private Text measurementMslText;
        private Text measurementLatitudeText;
        private Text measurementLongitudeText;
        private Text zoomText;
        private Text aglText;
        private Text verticalSpeedText;
        private Text distanceText;
        private Text horizontalSpeedText;
        private Text meanSeaLevelText;
        private Text droneGpsText;
        private Text compassCardinalText;
        private Text compassHeadingText;
        private Text compassLeftAngleText;
        private Text compassRightAngleText;
        private Text cameraAngleText;
        /// <summary>
        /// Indexed like CameraAnglePresets; ResolveUi fills it from the CameraAngleButtonPanel
        /// children.
        /// </summary>
        private readonly Button[] cameraAnglePresetButtons = new Button[3];
        private Text[] cameraAnglePresetTexts = new Text[3];
        private RectTransform cameraAngleImage;
        private RectTransform[] cameraAnglePresetImages = new RectTransform[3];
        private RectTransform compassBackground;
        private RectTransform levelMaskImage;
        /// <summary>
        /// Filled in N, S, W, E order so that each slot lines up with CardinalBearings.
        /// </summary>
        private Image[] cardinalImages = new Image[4];
        /// <summary>
        /// Authored z rotation of the level mask; roll is applied relative to it, and UnInit
        /// restores it. It is captured only once, because hasLevelMaskBaseRotation is never
        /// cleared.
        /// </summary>
        private float levelMaskBaseRotation;
        private bool hasLevelMaskBaseRotation;

        /// <summary>
        /// Separate arrays for the target query and the ground query, so the two raycasts in one
        /// sample do not overwrite each other's hits.
        /// </summary>
        private RaycastHit[] telemetryTargetHits;
        private RaycastHit[] telemetryAglHits;
        /// <summary>
        /// Drone position from the previous SampleNow, used for the finite-difference velocity.
        /// </summary>
        private Vector3 telemetryPreviousPosition;
        /// <summary>
        /// Drone position at initialisation or configuration; HomeDistanceMeters measures the
        /// horizontal distance from this point.
        /// </summary>
        private Vector3 telemetryHomePosition;
        /// <summary>
        /// Last heading computed from a forward vector with a usable horizontal part;
        /// CalculateHeading returns it while the drone points straight up or down.
        /// </summary>
        private float lastValidHeading;
        private bool hasPreviousTelemetryPosition;
        private bool hasTelemetryHomePosition;
        /// <summary>
        /// Each saturation warning is logged at most once per component instance, because these
        /// flags are never cleared.
        /// </summary>
        private bool targetBufferWarningIssued;
        private bool aglBufferWarningIssued;
        /// <summary>
        /// State for the smoothed compass heading; RenderUnavailableState and UnInit clear it so
        /// the next valid sample snaps instead of sweeping.
        /// </summary>
        private float displayedHeading;
        private float headingVelocity;
        private bool headingInitialized;

        private bool recognitionEnabled;
        private Canvas rootCanvas;
        private CanvasGroup hudCanvasGroup;
        private RectTransform recognitionOverlayRoot;
        /// <summary>
        /// Reused list that CopyActiveTargets refills every LateUpdate.
        /// </summary>
        private readonly List<DroneRecognitionTarget> recognitionTargets = new List<DroneRecognitionTarget>();
        /// <summary>
        /// One frame per target ever shown. Entries are hidden and reused rather than removed, so a
        /// target keeps its UI objects across frames.
        /// </summary>
        private readonly Dictionary<DroneRecognitionTarget, RecognitionFrame> recognitionFrames = new Dictionary<DroneRecognitionTarget, RecognitionFrame>();
        private readonly Vector3[] recognitionVisibilitySamples = new Vector3[RecognitionVisibilitySampleCount];
        private readonly RaycastHit[] recognitionRaycastHits = new RaycastHit[RecognitionRaycastBufferSize];

        private Camera miniMapCamera;

        /// <summary>
        /// Camera whose field of view was captured for zooming. Null forces EnsureZoomInitialized
        /// to capture again, and it stays null for an orthographic camera.
        /// </summary>
        private Camera initializedZoomCamera;
        /// <summary>
        /// Captured starting field of view; it is both the zoom target's upper limit and the
        /// numerator of ZoomFactor.
        /// </summary>
        private float initialFieldOfView;
        private float targetFieldOfView;
        private float zoomVelocity;
        /// <summary>
        /// -1 means no finger is holding a zoom button.
        /// </summary>
        private int activeZoomTouchFingerId = -1;
        /// <summary>
        /// +1 for zoom in, -1 for zoom out, 0 when idle; it is passed straight to ApplyZoomInput as
        /// a scroll step.
        /// </summary>
        private int activeZoomTouchDirection;
        private float nextZoomTouchRepeatTime;
        /// <summary>
        /// The EventSystem drag threshold saved before it is raised, so UnInit can put it back; the
        /// flag stops a second save from overwriting the real original.
        /// </summary>
        private int originalPixelDragThreshold;
        private bool hasOriginalPixelDragThreshold;

        private bool isInitialized;

        public bool RecognitionEnabled => recognitionEnabled;

        public Camera MiniMapCamera => miniMapCamera;

        /// <summary>
        /// Written by SampleNow each frame; it is default until the first sample and after the
        /// drone root goes missing.
        /// </summary>
        public DroneTelemetrySnapshot Current { get; private set; }

        public Camera DroneCamera => droneCamera;

        public Transform DroneRoot => droneRoot;

        public bool TargetRangingEnabled => targetRangingEnabled;

        /// <summary>
        /// TargetWorldPosition is valid only while this is true, and the target latitude, longitude
        /// and sea level keep their last hit values when it is false.
        /// </summary>
        public bool HasTargetWorldPosition { get; private set; }

        public Vector3 TargetWorldPosition { get; private set; }

        /// <summary>
        /// Horizontal distance only; a climb straight up from the home point leaves it at zero.
        /// </summary>
        public float HomeDistanceMeters { get; private set; }

        public float DroneMeanSeaLevelMeters { get; private set; }

        public double DroneLatitudeDegrees { get; private set; }

        public double DroneLongitudeDegrees { get; private set; }

        public float TargetMeanSeaLevelMeters { get; private set; }

        public double TargetLatitudeDegrees { get; private set; }

        public double TargetLongitudeDegrees { get; private set; }

        public bool ZoomEnabled => zoomEnabled;

        public float TargetFieldOfView => targetFieldOfView;

        /// <summary>
        /// Ratio of the captured field of view to the camera's current one, floored at 1; for
        /// example, 60 / 30 gives 2.0, shown as "2.0X". It returns 1 when there is no camera or a
        /// zero field of view, so no division by zero occurs.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                if (droneCamera == null || droneCamera.fieldOfView <= Mathf.Epsilon)
                {
                    return 1f;
                }

                return Mathf.Max(1f, initialFieldOfView / droneCamera.fieldOfView);
            }
        }

        /// <summary>
        /// The HUD starts hidden and non-interactive, and it stays that way until Init completes.
        /// </summary>
        private void Awake()
        {
            SetHudVisible(false);
        }

        /// <summary>
        /// Requires both arguments. A second call with the same pair is ignored, while a new camera
        /// or root first tears down the previous setup through UnInit. The recognition camera
        /// follows the drone camera, and clearing initializedZoomCamera makes the zoom capture the
        /// new camera's field of view.
        /// </summary>
        public void Init(Camera cameraSource, Transform root)
        {
            if (cameraSource == null)
            {
                Debug.LogError("DroneHudController 初始化失败：无人机相机不能为空。", this);
                return;
            }

            if (root == null)
            {
                Debug.LogError("DroneHudController 初始化失败：无人机根节点不能为空。", this);
                return;
            }

            if (isInitialized && droneCamera == cameraSource && droneRoot == root)
            {
                return;
            }

            if (isInitialized)
            {
                UnInit();
            }

            droneCamera = cameraSource;
            droneRoot = root;
            recognitionCamera = cameraSource;
            initializedZoomCamera = null;

            InitializeHud();
        }

        private void InitializeHud()
        {
            ApplyThermalVisionSettings();
            ResolveSources();
            // Captures the camera's starting field of view before any zoom input can arrive.
            EnsureZoomInitialized();
            EnsureTelemetryBuffers();
            // Home position comes before the previous position, so both start at the drone's
            // current location and the first sample reports zero distance and speed.
            CaptureTelemetryHomePosition();
            InitializeTelemetryPosition();

            // UI lookups must run before hit padding, listener registration and every Apply call
            // below, because all of them act on the elements found here.
            ResolveUi();
            ApplyTouchHitPadding();
            ApplyTouchEventSystemSettings();
            ResolveMiniMapReferences();
            EnsureRecognitionOverlay();
            RegisterListeners();

            // Infrared always starts off whatever the toggle shows; the toggle is silently forced
            // to match.
            ThermalVisionRendererFeature.RuntimeEnabled = false;
            SetToggleWithoutNotify(infraredToggle, false);
            ApplyInfrared(false);

            // Measurement and the compass default to off when their toggle is missing, while zoom
            // defaults to on.
            bool measurementEnabled = measurementToggle != null && measurementToggle.isOn;
            ApplyMeasurement(measurementEnabled);

            bool zoomIsEnabled = zoomToggle == null || zoomToggle.isOn;
            ApplyZoomEnabled(zoomIsEnabled);

            bool compassEnabled = compassToggle != null && compassToggle.isOn;
            ApplyCompassPanel(compassEnabled);

            SetRecognitionEnabled(recognitionToggle != null && recognitionToggle.isOn);
            SetActive(cameraAngleButtonPanel, false);
            SetActive(zoomButtonPanel, false);
            SetActive(situationMapPanel, true);

            // The mini-map camera needs the render texture resolved above, and
            // RenderUnavailableState fills placeholder text until the first sample.
            CreateMiniMapCamera();
            UpdateMiniMap();
            RenderCameraAngle();
            RenderUnavailableState();

            // Set last because Update and LateUpdate return early until this flag is true.
            isInitialized = true;
            SetHudVisible(true);
        }

        /// <summary>
        /// Sampling comes before rendering so the text shows this frame's snapshot, and zoom input
        /// is applied before RenderZoom reads the factor.
        /// </summary>
        private void Update()
        {
            if (!isInitialized)
            {
                return;
            }

            ResolveSources();
            SampleNow(Time.deltaTime);
            HandleCameraAngleShortcuts();
            UpdateZoom();
            UpdateTouchZoom();
            RenderTelemetry();
            RenderZoom();
            RenderCameraAngle();
            RenderLevelMask();
        }

        /// <summary>
        /// Mirrors the inspector ranges in code. maximumFieldOfView is kept at least one degree
        /// above the minimum, so a minimum of 40 with a maximum of 30 becomes 41. Thermal settings
        /// are also pushed live and the buffers are resized.
        /// </summary>
        private void OnValidate()
        {
            maximumTargetDistance = Mathf.Max(0.1f, maximumTargetDistance);
            maximumAglDistance = Mathf.Max(0.1f, maximumAglDistance);
            telemetryHitBufferCapacity = Mathf.Max(MinimumTelemetryBufferCapacity, telemetryHitBufferCapacity);
            compassHeadingSmoothTime = Mathf.Max(0.01f, compassHeadingSmoothTime);
            minimumFieldOfView = Mathf.Clamp(minimumFieldOfView, 1f, 178f);
            maximumFieldOfView = Mathf.Clamp(maximumFieldOfView, minimumFieldOfView + 1f, 179f);
            zoomDegreesPerScrollStep = Mathf.Max(1f, zoomDegreesPerScrollStep);
            zoomSmoothTime = Mathf.Max(0.01f, zoomSmoothTime);
            touchHitPadding = Mathf.Max(0f, touchHitPadding);
            zoomTouchHoldDelay = Mathf.Max(0.1f, zoomTouchHoldDelay);
            zoomTouchRepeatInterval = Mathf.Max(0.03f, zoomTouchRepeatInterval);
            touchDragThresholdMillimeters = Mathf.Max(0.5f, touchDragThresholdMillimeters);
            thermalEffectStrength = Mathf.Clamp01(thermalEffectStrength);
            thermalContrast = Mathf.Clamp(thermalContrast, 0.25f, 4f);
            thermalBrightness = Mathf.Clamp(thermalBrightness, -1f, 1f);
            thermalColdGain = Mathf.Clamp01(thermalColdGain);
            thermalHotEdgeLuminance = Mathf.Clamp01(thermalHotEdgeLuminance);
            thermalHotCenterLuminance = Mathf.Clamp(thermalHotCenterLuminance, 0f, 2f);
            thermalFresnelPower = Mathf.Clamp(thermalFresnelPower, 0.05f, 8f);
            ApplyThermalVisionSettings();
            EnsureTelemetryBuffers();
        }

        /// <summary>
        /// Runs after every Update, so the mini-map camera and recognition boxes use positions
        /// after movement. The camera is recreated whenever it is missing, for example once a
        /// render texture becomes available.
        /// </summary>
        private void LateUpdate()
        {
            if (!isInitialized)
            {
                return;
            }

            ResolveSources();
            ResolveMiniMapReferences();
            if (miniMapCamera == null)
            {
                CreateMiniMapCamera();
            }

            UpdateMiniMap();

            EnsureRecognitionOverlay();
            RenderRecognitionTargets();
        }

        /// <summary>
        /// There is no matching OnEnable, so re-enabling the component leaves the HUD hidden until
        /// Init is called again.
        /// </summary>
        private void OnDisable()
        {
            UnInit();
        }

        private void OnDestroy()
        {
            UnInit();
        }

        /// <summary>
        /// Always hides the HUD, even when not initialized; the rest of the teardown runs only once
        /// per Init. Clearing the home, previous-position and heading flags makes the next Init
        /// start fresh.
        /// </summary>
        public void UnInit()
        {
            SetHudVisible(false);

            if (!isInitialized)
            {
                return;
            }

            UnregisterListeners();
            ThermalVisionRendererFeature.RuntimeEnabled = false;
            HideAllRecognitionFrames();

            if (miniMapTargetMarker != null)
            {
                SetActive(miniMapTargetMarker.gameObject, false);
            }

            ResetLevelMaskRotation();
            ResetZoomTouch();
            RestoreTouchEventSystemSettings();

            if (miniMapCamera != null)
            {
                // The render texture is detached before the camera object is destroyed. Destroy is
                // deferred in play mode, while edit mode needs DestroyImmediate.
                miniMapCamera.targetTexture = null;
                if (Application.isPlaying)
                {
                    Destroy(miniMapCamera.gameObject);
                }
                else
                {
                    DestroyImmediate(miniMapCamera.gameObject);
                }

                miniMapCamera = null;
            }

            hasTelemetryHomePosition = false;
            hasPreviousTelemetryPosition = false;
            headingInitialized = false;
            isInitialized = false;
        }

        /// <summary>
        /// Uses a CanvasGroup on this object, adding one if none exists. Hiding sets alpha to 0 and
        /// stops interaction and raycast blocking, but leaves every object active.
        /// </summary>
        private void SetHudVisible(bool visible)
        {
            if (hudCanvasGroup == null)
            {
                hudCanvasGroup = GetComponent<CanvasGroup>();
            }

            if (hudCanvasGroup == null)
            {
                hudCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            hudCanvasGroup.alpha = visible ? 1f : 0f;
            hudCanvasGroup.interactable = visible;
            hudCanvasGroup.blocksRaycasts = visible;
        }

        /// <summary>
        /// Mirrors RegisterListeners line for line with the same method groups, so each
        /// RemoveListener matches an earlier AddListener.
        /// </summary>
        private void UnregisterListeners()
        {
            if (measurementToggle != null) measurementToggle.onValueChanged.RemoveListener(ApplyMeasurement);
            if (infraredToggle != null) infraredToggle.onValueChanged.RemoveListener(ApplyInfrared);
            if (zoomToggle != null) zoomToggle.onValueChanged.RemoveListener(ApplyZoomEnabled);
            if (compassToggle != null) compassToggle.onValueChanged.RemoveListener(ApplyCompassPanel);
            if (recognitionToggle != null) recognitionToggle.onValueChanged.RemoveListener(SetRecognitionEnabled);
            if (cameraAngleButton != null) cameraAngleButton.onClick.RemoveListener(ToggleCameraAnglePanel);
            if (zoomButton != null) zoomButton.onClick.RemoveListener(ToggleZoomButtonPanel);
            if (zoomInButton != null) zoomInButton.onClick.RemoveListener(ZoomIn);
            if (zoomOutButton != null) zoomOutButton.onClick.RemoveListener(ZoomOut);
            if (cameraAnglePresetButtons[0] != null) cameraAnglePresetButtons[0].onClick.RemoveListener(ApplyCameraAngle0);
            if (cameraAnglePresetButtons[1] != null) cameraAnglePresetButtons[1].onClick.RemoveListener(ApplyCameraAngle45);
            if (cameraAnglePresetButtons[2] != null) cameraAnglePresetButtons[2].onClick.RemoveListener(ApplyCameraAngle90);
        }

        private void ResolveSources()
        {
            if (recognitionCamera == null)
            {
                recognitionCamera = droneCamera;
            }
        }

        /// <summary>
        /// All paths are relative to this transform. A missing element leaves its field null, and
        /// every consumer null-checks it.
        /// </summary>
        private void ResolveUi()
        {
            measurementToggle = FindComponent<Toggle>("TopMenuPanel/MeasurementToggle");
            infraredToggle = FindComponent<Toggle>("LeftMenuPanel/InfraredToggle");
            zoomToggle = FindComponent<Toggle>("LeftMenuPanel/ZoomToggle");
            compassToggle = FindComponent<Toggle>("TopMenuPanel/CompassToggle");
            recognitionToggle = recognitionToggle != null
                ? recognitionToggle
                : FindComponent<Toggle>("TopMenuPanel/RecognizeToggle");
            cameraAngleButton = FindComponent<Button>("CameraAngleButton");
            cameraAngleButtonPanel = FindObject("CameraAngleButtonPanel");
            zoomButton = FindComponent<Button>("Zoom");
            zoomButtonPanel = FindObject("ZoomButtonPanel");
            zoomInButton = FindComponent<Button>("ZoomButtonPanel/ZoomInButton");
            zoomOutButton = FindComponent<Button>("ZoomButtonPanel/ZoomOutButton");
            zoomInButtonRect = zoomInButton != null ? zoomInButton.transform as RectTransform : null;
            zoomOutButtonRect = zoomOutButton != null ? zoomOutButton.transform as RectTransform : null;
            cameraAngleText = FindComponent<Text>("CameraAngleButton/CameraAngleText");
            Image angleImage = FindComponent<Image>("CameraAngleButton/CameraAngleImage");
            cameraAngleImage = angleImage != null ? angleImage.rectTransform : null;
            string[] presetPaths = { "CameraAngle0Button", "CameraAngle45Button", "CameraAngle90Button" };
            for (int index = 0; index < presetPaths.Length; index++)
            {
                string path = "CameraAngleButtonPanel/" + presetPaths[index];
                cameraAnglePresetButtons[index] = FindComponent<Button>(path);
                cameraAnglePresetTexts[index] = FindComponent<Text>(path + "/CameraAngleText");
                Image presetAngleImage = FindComponent<Image>(path + "/CameraAngleImage");
                cameraAnglePresetImages[index] = presetAngleImage != null ? presetAngleImage.rectTransform : null;
            }

            measurementPanel = FindObject("MeasurementPanel");
            compassPanel = FindObject("CompassPanel");
            situationMapPanel = FindObject("SituationMapPanel");
            aim = FindObject("Aim");
            aimProgressImage = FindComponent<Image>("Aim/ProgressImage");
            measurementRangeText = FindComponent<Text>("MeasurementPanel/RNGText");
            measurementMslText = FindComponent<Text>("MeasurementPanel/MSLText");
            measurementLatitudeText = FindComponent<Text>("MeasurementPanel/LatitudeText");
            measurementLongitudeText = FindComponent<Text>("MeasurementPanel/LongitudeText");
            zoomText = FindComponent<Text>("Zoom/ZoomText");
            aglText = FindComponent<Text>("Direction/AboveGroundLevelText");
            verticalSpeedText = FindComponent<Text>("Direction/VerticalSpeedText");
            distanceText = FindComponent<Text>("Direction/DistanceText");
            horizontalSpeedText = FindComponent<Text>("Direction/HorizontalSpeedText");
            meanSeaLevelText = FindComponent<Text>("MeanSeaLevelText");
            droneGpsText = FindComponent<Text>("DroneGPSText");
            compassCardinalText = FindComponent<Text>("CompassPanel/N");
            compassHeadingText = FindComponent<Text>("CompassPanel/Text");
            compassLeftAngleText = FindComponent<Text>("CompassPanel/LeftAngleText");
            compassRightAngleText = FindComponent<Text>("CompassPanel/RightAngleText");

            // This background is both the rotating compass dial and the parent that the cardinal
            // images are looked up under.
            Transform bg = transform.Find("Direction/Map/BGImage");
            compassBackground = bg as RectTransform;
            Transform mask = transform.Find("Direction/Map/LevelMaskImage");
            levelMaskImage = mask as RectTransform;
            if (!hasLevelMaskBaseRotation && levelMaskImage != null)
            {
                levelMaskBaseRotation = levelMaskImage.localEulerAngles.z;
                hasLevelMaskBaseRotation = true;
            }

            // Each cardinal image that is found is forced active, so UpdateCompass can fade it
            // instead of showing or hiding it.
            string[] cardinalNames = { "NImage", "SImage", "WImage", "EImage" };
            for (int index = 0; index < cardinalNames.Length; index++)
            {
                Transform cardinalTransform = bg != null ? bg.Find(cardinalNames[index]) : null;
                cardinalImages[index] = cardinalTransform != null ? cardinalTransform.GetComponent<Image>() : null;
                if (cardinalTransform != null)
                {
                    cardinalTransform.gameObject.SetActive(true);
                }
            }
        }

        private void RegisterListeners()
        {
            if (measurementToggle != null) measurementToggle.onValueChanged.AddListener(ApplyMeasurement);
            if (infraredToggle != null) infraredToggle.onValueChanged.AddListener(ApplyInfrared);
            if (zoomToggle != null) zoomToggle.onValueChanged.AddListener(ApplyZoomEnabled);
            if (compassToggle != null) compassToggle.onValueChanged.AddListener(ApplyCompassPanel);
            if (recognitionToggle != null) recognitionToggle.onValueChanged.AddListener(SetRecognitionEnabled);
            if (cameraAngleButton != null) cameraAngleButton.onClick.AddListener(ToggleCameraAnglePanel);
            if (zoomButton != null) zoomButton.onClick.AddListener(ToggleZoomButtonPanel);
            if (zoomInButton != null) zoomInButton.onClick.AddListener(ZoomIn);
            if (zoomOutButton != null) zoomOutButton.onClick.AddListener(ZoomOut);
            if (cameraAnglePresetButtons[0] != null) cameraAnglePresetButtons[0].onClick.AddListener(ApplyCameraAngle0);
            if (cameraAnglePresetButtons[1] != null) cameraAnglePresetButtons[1].onClick.AddListener(ApplyCameraAngle45);
            if (cameraAnglePresetButtons[2] != null) cameraAnglePresetButtons[2].onClick.AddListener(ApplyCameraAngle90);
        }

        /// <summary>
        /// Handles at most one step per frame, and the up key wins if both keys are pressed; up
        /// moves toward a smaller pitch preset.
        /// </summary>
        private void HandleCameraAngleShortcuts()
        {
            if (Input.GetKeyDown(cameraAngleUpShortcut))
            {
                StepCameraAngle(-1);
            }
            else if (Input.GetKeyDown(cameraAngleDownShortcut))
            {
                StepCameraAngle(1);
            }
        }

        private void ToggleCameraAnglePanel()
        {
            if (cameraAngleButtonPanel != null)
            {
                cameraAngleButtonPanel.SetActive(!cameraAngleButtonPanel.activeSelf);
            }
        }

        /// <summary>
        /// Ignored while zoom is disabled. Closing the panel also cancels any held zoom button.
        /// </summary>
        private void ToggleZoomButtonPanel()
        {
            if (zoomButtonPanel != null && zoomEnabled)
            {
                zoomButtonPanel.SetActive(!zoomButtonPanel.activeSelf);
                if (!zoomButtonPanel.activeSelf)
                {
                    ResetZoomTouch();
                }
            }
        }

        private void ZoomIn()
        {
            ApplyZoomInput(1f);
        }

        private void ZoomOut()
        {
            ApplyZoomInput(-1f);
        }

        private void ApplyCameraAngle0()
        {
            ApplyCameraAnglePreset(0);
        }

        private void ApplyCameraAngle45()
        {
            ApplyCameraAnglePreset(1);
        }

        private void ApplyCameraAngle90()
        {
            ApplyCameraAnglePreset(2);
        }

        /// <summary>
        /// Out-of-range indices are ignored. The preset request is raised, the panel closes and the
        /// chosen preset is highlighted; RenderCameraAngle re-derives the highlight from the actual
        /// pitch on the next frame, so it clears if the camera never reaches the preset.
        /// </summary>
        private void ApplyCameraAnglePreset(int index)
        {
            if (index < 0 || index >= CameraAnglePresets.Length)
            {
                return;
            }

            CameraAngleRequested?.Invoke(CameraAnglePresets[index]);
            SetActive(cameraAngleButtonPanel, false);
            UpdateCameraAngleSelection(index);
        }

        /// <summary>
        /// Finds the nearest preset beyond the current pitch in the requested direction. For
        /// example, at 30 degrees, +1 picks 45 (index 1) and -1 picks 0 (index 0).
        /// </summary>
        private void StepCameraAngle(int direction)
        {
            if (droneCamera == null || direction == 0)
            {
                return;
            }

            float currentPitch = Mathf.Clamp(GetCameraPitchDegrees(), 0f, 90f);
            // This is the fallback when no preset lies beyond the current pitch, so stepping down
            // at 90 or up at 0 re-requests the end preset.
            int nextIndex = direction > 0 ? CameraAnglePresets.Length - 1 : 0;
            if (direction > 0)
            {
                for (int index = 0; index < CameraAnglePresets.Length; index++)
                {
                    if (CameraAnglePresets[index] > currentPitch + 0.01f)
                    {
                        nextIndex = index;
                        break;
                    }
                }
            }
            else
            {
                for (int index = CameraAnglePresets.Length - 1; index >= 0; index--)
                {
                    if (CameraAnglePresets[index] < currentPitch - 0.01f)
                    {
                        nextIndex = index;
                        break;
                    }
                }
            }

            ApplyCameraAnglePreset(nextIndex);
        }

        /// <summary>
        /// Settings are pushed before the effect is switched on, so it never starts with stale
        /// values.
        /// </summary>
        private void ApplyInfrared(bool enabled)
        {
            ApplyThermalVisionSettings();
            ThermalVisionRendererFeature.RuntimeEnabled = enabled;
            SetToggleWithoutNotify(infraredToggle, enabled);
        }

        private void ApplyThermalVisionSettings()
        {
            ThermalVisionRendererFeature.ConfigureRuntimeSettings(
                thermalEffectStrength,
                thermalContrast,
                thermalBrightness,
                thermalMinColor,
                thermalMidColor,
                thermalMaxColor,
                thermalColdGain,
                thermalHotEdgeLuminance,
                thermalHotCenterLuminance,
                thermalFresnelPower);
        }

        /// <summary>
        /// Ranging, the measurement panel and the aim marker switch together with the toggle.
        /// </summary>
        private void ApplyMeasurement(bool enabled)
        {
            SetTargetRangingEnabled(enabled);
            SetToggleWithoutNotify(measurementToggle, enabled);
            SetActive(measurementPanel, enabled);
            SetActive(aim, enabled);
        }

        /// <summary>
        /// Disabling zoom hides the zoom button panel and cancels any held touch, so no repeat can
        /// fire afterwards.
        /// </summary>
        private void ApplyZoomEnabled(bool enabled)
        {
            zoomEnabled = enabled;
            SetToggleWithoutNotify(zoomToggle, enabled);

            if (!enabled)
            {
                SetActive(zoomButtonPanel, false);
                ResetZoomTouch();
            }
        }

        /// <summary>
        /// Includes inactive children. Negative raycastPadding enlarges each graphic's hit area
        /// without changing how it looks.
        /// </summary>
        private void ApplyTouchHitPadding()
        {
            Selectable[] selectables = GetComponentsInChildren<Selectable>(true);
            for (int index = 0; index < selectables.Length; index++)
            {
                Graphic graphic = selectables[index] != null ? selectables[index].targetGraphic : null;
                if (graphic != null)
                {
                    float effectivePadding = GetTouchHitPadding(selectables[index]);
                    Vector4 expandedPadding = new Vector4(-effectivePadding, -effectivePadding, -effectivePadding, -effectivePadding);
                    graphic.raycastPadding = expandedPadding;
                }
            }
        }

        /// <summary>
        /// Caps the padding at half the parent's layout spacing minus one pixel, so neighbouring
        /// hit areas do not meet. For example, a spacing of 20 limits the default 32 to 9, and a
        /// spacing of 2 or less gives 0.
        /// </summary>
        private float GetTouchHitPadding(Selectable selectable)
        {
            if (selectable == null || selectable.transform.parent == null)
            {
                return touchHitPadding;
            }

            float effectivePadding = touchHitPadding;
            VerticalLayoutGroup verticalLayoutGroup = selectable.transform.parent.GetComponent<VerticalLayoutGroup>();
            if (verticalLayoutGroup != null)
            {
                effectivePadding = Mathf.Min(effectivePadding, Mathf.Max(0f, verticalLayoutGroup.spacing * 0.5f - 1f));
            }

            HorizontalLayoutGroup horizontalLayoutGroup = selectable.transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (horizontalLayoutGroup != null)
            {
                effectivePadding = Mathf.Min(effectivePadding, Mathf.Max(0f, horizontalLayoutGroup.spacing * 0.5f - 1f));
            }

            return effectivePadding;
        }

        /// <summary>
        /// For example, 2 mm at the fallback 160 dpi is 12.6, which rounds to 13 pixels. The
        /// threshold is only ever raised above the saved original, never lowered.
        /// </summary>
        private void ApplyTouchEventSystemSettings()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }

            if (!hasOriginalPixelDragThreshold)
            {
                originalPixelDragThreshold = eventSystem.pixelDragThreshold;
                hasOriginalPixelDragThreshold = true;
            }

            // Screen.dpi is 0 when the platform cannot report it, so 160 is used instead.
            float dpi = Screen.dpi > 0f ? Screen.dpi : 160f;
            int touchThreshold = Mathf.RoundToInt(touchDragThresholdMillimeters * dpi / 25.4f);
            eventSystem.pixelDragThreshold = Mathf.Max(originalPixelDragThreshold, touchThreshold);
        }

        private void RestoreTouchEventSystemSettings()
        {
            if (!hasOriginalPixelDragThreshold)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.pixelDragThreshold = originalPixelDragThreshold;
            }

            hasOriginalPixelDragThreshold = false;
        }

        /// <summary>
        /// Keeps a press-and-hold on a zoom button repeating. A plain tap is handled by the
        /// button's onClick listener, and this loop adds repeats after the hold delay.
        /// </summary>
        private void UpdateTouchZoom()
        {
            if (!zoomEnabled || zoomButtonPanel == null || !zoomButtonPanel.activeInHierarchy)
            {
                ResetZoomTouch();
                return;
            }

            // With no finger tracked, the first touch that begins inside either zoom button is
            // adopted, and its first repeat is scheduled after zoomTouchHoldDelay.
            if (activeZoomTouchFingerId < 0)
            {
                for (int index = 0; index < Input.touchCount; index++)
                {
                    Touch touch = Input.GetTouch(index);
                    if (touch.phase != TouchPhase.Began)
                    {
                        continue;
                    }

                    int direction = GetTouchZoomDirection(touch.position);
                    if (direction != 0)
                    {
                        activeZoomTouchFingerId = touch.fingerId;
                        activeZoomTouchDirection = direction;
                        nextZoomTouchRepeatTime = Time.unscaledTime + zoomTouchHoldDelay;
                        break;
                    }
                }

                return;
            }

            for (int index = 0; index < Input.touchCount; index++)
            {
                Touch touch = Input.GetTouch(index);
                if (touch.fingerId != activeZoomTouchFingerId)
                {
                    continue;
                }

                // Lifting the finger, a cancelled touch, or sliding off the button or onto the
                // other one ends the hold.
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled ||
                    GetTouchZoomDirection(touch.position) != activeZoomTouchDirection)
                {
                    ResetZoomTouch();
                    return;
                }

                if (Time.unscaledTime >= nextZoomTouchRepeatTime)
                {
                    ApplyZoomInput(activeZoomTouchDirection);
                    nextZoomTouchRepeatTime = Time.unscaledTime + zoomTouchRepeatInterval;
                }

                return;
            }

            // The tracked finger is no longer among the touches, so the hold is dropped.
            ResetZoomTouch();
        }

        /// <summary>
        /// Tests the padded rects with no camera, which fits a screen-space overlay canvas; zoom in
        /// is checked first, so it wins where the two padded areas overlap.
        /// </summary>
        private int GetTouchZoomDirection(Vector2 screenPosition)
        {
            float zoomInTouchPadding = GetTouchHitPadding(zoomInButton);
            Vector4 zoomInPadding = new Vector4(-zoomInTouchPadding, -zoomInTouchPadding, -zoomInTouchPadding, -zoomInTouchPadding);
            if (zoomInButtonRect != null && RectTransformUtility.RectangleContainsScreenPoint(zoomInButtonRect, screenPosition, null, zoomInPadding))
            {
                return 1;
            }

            float zoomOutTouchPadding = GetTouchHitPadding(zoomOutButton);
            Vector4 zoomOutPadding = new Vector4(
                -zoomOutTouchPadding,
                -zoomOutTouchPadding,
                -zoomOutTouchPadding,
                -zoomOutTouchPadding);
            if (zoomOutButtonRect != null && RectTransformUtility.RectangleContainsScreenPoint(zoomOutButtonRect, screenPosition, null, zoomOutPadding))
            {
                return -1;
            }

            return 0;
        }

        private void ResetZoomTouch()
        {
            activeZoomTouchFingerId = -1;
            activeZoomTouchDirection = 0;
            nextZoomTouchRepeatTime = 0f;
        }

        /// <summary>
        /// Positive input narrows the field of view. For example, with a target of 60, an input of
        /// +1 and 5 degrees per step, the target becomes 55, always clamped between
        /// minimumFieldOfView and the captured initial value.
        /// </summary>
        public void ApplyZoomInput(float scrollDelta)
        {
            if (!zoomEnabled || Mathf.Abs(scrollDelta) < 0.001f)
            {
                return;
            }

            EnsureZoomInitialized();
            if (initializedZoomCamera == null)
            {
                return;
            }

            targetFieldOfView = Mathf.Clamp(
                targetFieldOfView - scrollDelta * zoomDegreesPerScrollStep,
                minimumFieldOfView,
                initialFieldOfView);
        }

        /// <summary>
        /// Orthographic cameras are never zoomed. The starting field of view is captured once per
        /// camera and clamped into the configured range, so a camera at 90 with a maximum of 75 is
        /// eased down to 75.
        /// </summary>
        private void EnsureZoomInitialized()
        {
            if (droneCamera == null || droneCamera.orthographic)
            {
                return;
            }

            if (initializedZoomCamera == droneCamera)
            {
                return;
            }

            initializedZoomCamera = droneCamera;
            initialFieldOfView = Mathf.Clamp(droneCamera.fieldOfView, minimumFieldOfView, maximumFieldOfView);
            targetFieldOfView = initialFieldOfView;
            zoomVelocity = 0f;
        }

        /// <summary>
        /// Reads the mouse wheel every frame. SmoothDamp uses unscaled time, so zoom still moves
        /// when the time scale is zero, and its speed is unbounded.
        /// </summary>
        private void UpdateZoom()
        {
            EnsureZoomInitialized();
            if (initializedZoomCamera == null)
            {
                return;
            }

            ApplyZoomInput(Input.mouseScrollDelta.y);

            droneCamera.fieldOfView = Mathf.SmoothDamp(
                droneCamera.fieldOfView,
                targetFieldOfView,
                ref zoomVelocity,
                zoomSmoothTime,
                float.PositiveInfinity,
                Time.unscaledDeltaTime);
        }

        private void ApplyCompassPanel(bool enabled)
        {
            SetToggleWithoutNotify(compassToggle, enabled);
            SetActive(compassPanel, enabled);
        }

        /// <summary>
        /// A missing drone root shows placeholders instead. Otherwise every readout is formatted
        /// from Current and the public properties that SampleNow wrote earlier this frame.
        /// </summary>
        private void RenderTelemetry()
        {
            if (droneRoot == null)
            {
                RenderUnavailableState();
                return;
            }

            DroneTelemetrySnapshot snapshot = Current;
            float targetHeading = Mathf.Repeat(snapshot.HeadingDegrees, 360f);
            // The first valid frame snaps to the heading; later frames ease toward it along the
            // shortest arc using unscaled time.
            if (!headingInitialized)
            {
                displayedHeading = targetHeading;
                headingInitialized = true;
            }
            else
            {
                displayedHeading = Mathf.SmoothDampAngle(
                    displayedHeading,
                    targetHeading,
                    ref headingVelocity,
                    compassHeadingSmoothTime,
                    float.PositiveInfinity,
                    Time.unscaledDeltaTime);
            }
            UpdateCompass(displayedHeading);
            string aglValue = FormatMeasurement(snapshot.HasAgl, snapshot.AglMeters, "m");
            string rangeValue = FormatMeasurement(snapshot.HasTargetDistance, snapshot.TargetDistanceMeters, "m");
            string homeDistanceValue = FormatMeasurement(true, HomeDistanceMeters, "m");
            string droneMeanSeaLevelValue = FormatMeasurement(true, DroneMeanSeaLevelMeters, "m");
            string targetMslValue = FormatMeasurement(HasTargetWorldPosition, TargetMeanSeaLevelMeters, "m");

            SetText(aglText, "AGL " + aglValue);
            SetText(verticalSpeedText, "V/S " + FormatSpeed(snapshot.VerticalSpeedMetersPerSecond));
            SetText(distanceText, "D " + homeDistanceValue);
            SetText(horizontalSpeedText, "H/S " + FormatSpeed(snapshot.HorizontalSpeedMetersPerSecond));
            SetText(measurementRangeText, "RNG " + rangeValue);
            SetText(measurementMslText, "MSL " + targetMslValue);
            SetText(meanSeaLevelText, "MSL " + droneMeanSeaLevelValue);
            SetText(droneGpsText, "飞机 " + FormatCoordinate(true, DroneLatitudeDegrees, 'N', 'S') + " " +
                FormatCoordinate(true, DroneLongitudeDegrees, 'E', 'W'));
            SetText(measurementLatitudeText, FormatCoordinate(HasTargetWorldPosition, TargetLatitudeDegrees, 'N', 'S'));
            SetText(measurementLongitudeText, FormatCoordinate(HasTargetWorldPosition, TargetLongitudeDegrees, 'E', 'W'));

            // The aim ring is full while the centre ray has a hit and empty otherwise.
            if (aimProgressImage != null)
            {
                aimProgressImage.fillAmount = snapshot.HasTargetDistance ? 1f : 0f;
            }
        }

        /// <summary>
        /// Clears the heading smoothing so the next valid frame snaps. It writes placeholders for
        /// the range, ground, speed and target readouts, but not for the drone sea-level or GPS
        /// text.
        /// </summary>
        private void RenderUnavailableState()
        {
            headingInitialized = false;
            headingVelocity = 0f;
            displayedHeading = 0f;
            UpdateCompass(0f);
            SetText(aglText, "AGL --");
            SetText(verticalSpeedText, "V/S 0.0m/s");
            SetText(distanceText, "D --");
            SetText(horizontalSpeedText, "H/S 0.0m/s");
            SetText(measurementRangeText, "RNG --");
            SetText(measurementMslText, "MSL --");
            SetText(measurementLatitudeText, "--");
            SetText(measurementLongitudeText, "--");
            if (aimProgressImage != null)
            {
                aimProgressImage.fillAmount = 0f;
            }
        }

        private void RenderZoom()
        {
            SetText(zoomText, ZoomFactor.ToString("0.0", CultureInfo.InvariantCulture) + "X\n变焦");
        }

        /// <summary>
        /// The readout shows the negated pitch, so a camera pitched 45 degrees down reads "-45.0°",
        /// and the icon is rotated by the same negated angle.
        /// </summary>
        private void RenderCameraAngle()
        {
            float cameraAngle = GetCameraPitchDegrees();
            // Angles under 0.05 are shown as 0 so that a tiny value does not print "-0.0".
            float displayedAngle = Mathf.Abs(cameraAngle) < 0.05f ? 0f : -cameraAngle;
            SetText(cameraAngleText, displayedAngle.ToString("0.0", CultureInfo.InvariantCulture) + "°");
            SetCameraAngleIconRotation(cameraAngleImage, -cameraAngle);
            for (int i = 0; i < cameraAnglePresetImages.Length; i++)
            {
                SetCameraAngleIconRotation(cameraAnglePresetImages[i], -CameraAnglePresets[i]);
            }

            // A preset is highlighted only when the pitch, clamped to 0 to 90, is within 0.1
            // degree of it; otherwise index -1 clears every highlight.
            float clampedAngle = Mathf.Clamp(cameraAngle, 0f, 90f);
            int selectedIndex = -1;
            for (int i = 0; i < CameraAnglePresets.Length; i++)
            {
                if (Mathf.Abs(CameraAnglePresets[i] - clampedAngle) < 0.1f)
                {
                    selectedIndex = i;
                    break;
                }
            }

            UpdateCameraAngleSelection(selectedIndex);
        }

        /// <summary>
        /// Measures the camera's x rotation relative to droneRoot, so the drone's own attitude is
        /// removed, and maps it into the range -180 to 180.
        /// </summary>
        private float GetCameraPitchDegrees()
        {
            if (droneCamera == null)
            {
                return 0f;
            }

            Quaternion cameraWorldRotation = droneCamera.transform.rotation;
            Quaternion localRotation = droneRoot != null && droneCamera.transform != droneRoot
                ? Quaternion.Inverse(droneRoot.rotation) * cameraWorldRotation
                : cameraWorldRotation;
            return NormalizeAngle(localRotation.eulerAngles.x);
        }

        /// <summary>
        /// Folds Euler angles from 0 to 360 into the range -180 to 180; for example, 350 becomes
        /// -10.
        /// </summary>
        private static float NormalizeAngle(float angle)
        {
            return angle > 180f ? angle - 360f : angle;
        }

        private void RenderLevelMask()
        {
            if (levelMaskImage == null || droneRoot == null)
            {
                return;
            }

            // The mask counter-rotates against roll relative to its authored angle, so it stays
            // level with the horizon.
            float roll = CalculateRollDegrees(droneRoot);
            levelMaskImage.localRotation = Quaternion.Euler(0f, 0f, levelMaskBaseRotation - roll);
        }

        private void ResetLevelMaskRotation()
        {
            if (levelMaskImage != null && hasLevelMaskBaseRotation)
            {
                levelMaskImage.localRotation = Quaternion.Euler(0f, 0f, levelMaskBaseRotation);
            }
        }

        /// <summary>
        /// Projects world up onto the plane perpendicular to forward and measures the signed angle
        /// from that to the transform's up around forward. A level transform gives 0, and one
        /// pointing straight up or down also returns 0.
        /// </summary>
        public static float CalculateRollDegrees(Transform source)
        {
            if (source == null)
            {
                return 0f;
            }

            Vector3 projectedUp = Vector3.ProjectOnPlane(Vector3.up, source.forward);
            if (projectedUp.sqrMagnitude <= HeadingProjectionThreshold)
            {
                return 0f;
            }

            return Vector3.SignedAngle(projectedUp.normalized, source.up, source.forward);
        }

        private static void SetCameraAngleIconRotation(RectTransform icon, float angle)
        {
            if (icon != null)
            {
                icon.localEulerAngles = new Vector3(0f, 0f, angle);
            }
        }

        /// <summary>
        /// Index -1 gives every preset the normal colour; buttons are recoloured through their
        /// target graphic, alongside their label text.
        /// </summary>
        private void UpdateCameraAngleSelection(int selectedIndex)
        {
            for (int index = 0; index < cameraAnglePresetButtons.Length; index++)
            {
                Color color = index == selectedIndex ? SelectedCameraAngleColor : NormalCameraAngleColor;
                Button button = cameraAnglePresetButtons[index];
                if (button != null && button.targetGraphic != null)
                {
                    button.targetGraphic.color = color;
                }
                if (cameraAnglePresetTexts[index] != null)
                {
                    cameraAnglePresetTexts[index].color = color;
                }
            }
        }

        /// <summary>
        /// The dial rotates by the heading while each cardinal image counter-rotates, so the
        /// letters stay upright.
        /// </summary>
        private void UpdateCompass(float heading)
        {
            if (compassBackground != null)
            {
                compassBackground.localEulerAngles = new Vector3(0f, 0f, heading);
            }

            for (int index = 0; index < cardinalImages.Length; index++)
            {
                Image cardinal = cardinalImages[index];
                if (cardinal == null)
                {
                    continue;
                }

                RectTransform rect = cardinal.rectTransform;
                rect.localEulerAngles = new Vector3(0f, 0f, -heading);
                // Opacity falls linearly from 1 when the letter's bearing equals the heading to
                // 0.45 when it is opposite; for example, a 90-degree difference gives 0.725.
                float difference = Mathf.Abs(Mathf.DeltaAngle(heading, CardinalBearings[index]));
                Color color = cardinal.color;
                color.a = Mathf.Lerp(0.45f, 1f, 1f - Mathf.Clamp01(difference / 180f));
                cardinal.color = color;
            }

            // The heading is rounded to whole degrees and then to the nearest quarter; for
            // example, 46 gives sector 1, and 350 rounds to 4, which wraps to sector 0.
            int roundedHeading = Mathf.RoundToInt(Mathf.Repeat(heading, 360f)) % 360;
            int sector = Mathf.RoundToInt(roundedHeading / 90f) % ChineseCardinalNames.Length;
            int sectorAngle = sector * 90;
            SetText(compassCardinalText, ChineseCardinalNames[sector] + " " + sectorAngle.ToString(CultureInfo.InvariantCulture));
            SetText(compassHeadingText, roundedHeading.ToString(CultureInfo.InvariantCulture) + "°");
            // Side labels read five degrees either way and wrap around north; for example, a
            // heading of 2 shows 357 on the left and 7 on the right.
            SetText(compassLeftAngleText, Mathf.RoundToInt(Mathf.Repeat(heading - 5f, 360f)).ToString(CultureInfo.InvariantCulture) + "°");
            SetText(compassRightAngleText, Mathf.RoundToInt(Mathf.Repeat(heading + 5f, 360f)).ToString(CultureInfo.InvariantCulture) + "°");
        }

        /// <summary>
        /// Alternative setup path that sets the sources and ray limits, recaptures the zoom and
        /// resets the home and previous positions. The recognition camera is left alone and is only
        /// filled from droneCamera while null.
        /// </summary>
        public void ConfigureTelemetry(
            Camera cameraSource,
            Transform root,
            LayerMask targetMask,
            LayerMask groundMask,
            float targetRange = 500f,
            float aglRange = 250f,
            int bufferCapacity = 16)
        {
            droneCamera = cameraSource;
            initializedZoomCamera = null;
            EnsureZoomInitialized();
            droneRoot = root;
            targetLayers = targetMask;
            groundLayers = groundMask;
            maximumTargetDistance = Mathf.Max(0.1f, targetRange);
            maximumAglDistance = Mathf.Max(0.1f, aglRange);
            telemetryHitBufferCapacity = Mathf.Max(MinimumTelemetryBufferCapacity, bufferCapacity);
            EnsureTelemetryBuffers();
            CaptureTelemetryHomePosition();
            InitializeTelemetryPosition();
        }

        /// <summary>
        /// Latitude is clamped to ±89.999 so that the cosine used for longitude scaling stays above
        /// zero.
        /// </summary>
        public void ConfigureGeoreference(
            double latitudeDegrees,
            double longitudeDegrees,
            float meanSeaLevelAtWorldOriginMeters,
            Vector3 worldOrigin)
        {
            originLatitudeDegrees = Mathf.Clamp((float)latitudeDegrees, -89.999f, 89.999f);
            originLongitudeDegrees = longitudeDegrees;
            worldZeroMeanSeaLevelMeters = meanSeaLevelAtWorldOriginMeters;
            georeferenceWorldOrigin = worldOrigin;
        }

        public void SetTargetRangingEnabled(bool enabled)
        {
            targetRangingEnabled = enabled;
        }

        /// <summary>
        /// Fills Current and the position properties in one pass: heading, finite-difference
        /// speeds, home distance, the drone's sea level and coordinates, an optional centre-ray
        /// target hit with its coordinates, and height above ground from a downward ray.
        /// </summary>
        public void SampleNow(float deltaTime)
        {
            ResolveSources();
            EnsureTelemetryBuffers();

            Transform drone = droneRoot;
            Camera sourceCamera = droneCamera;
            // Without a root, the snapshot and target flag are cleared, and the next valid sample
            // reports zero speed instead of a jump.
            if (drone == null)
            {
                Current = default;
                hasPreviousTelemetryPosition = false;
                HasTargetWorldPosition = false;
                HomeDistanceMeters = 0f;
                return;
            }

            // The fallback heading is updated only when the horizontal forward is usable, so
            // pointing straight up or down keeps the last real heading.
            float heading = CalculateHeading(drone.forward, lastValidHeading);
            Vector3 forward = Vector3.ProjectOnPlane(drone.forward, Vector3.up);
            if (forward.sqrMagnitude >= HeadingProjectionThreshold)
            {
                lastValidHeading = heading;
            }

            Vector3 position = drone.position;
            float horizontalSpeed = 0f;
            float verticalSpeed = 0f;
            // For example, a move of (3, 1, 4) over 0.5 s gives a velocity of (6, 2, 8), so the
            // horizontal speed is 10 and the vertical speed is 2.
            if (hasPreviousTelemetryPosition && deltaTime > Mathf.Epsilon)
            {
                Vector3 velocity = (position - telemetryPreviousPosition) / deltaTime;
                horizontalSpeed = new Vector2(velocity.x, velocity.z).magnitude;
                verticalSpeed = velocity.y;
            }

            telemetryPreviousPosition = position;
            hasPreviousTelemetryPosition = true;

            // Covers a root that was missing at initialisation; the home point becomes the first
            // position seen.
            if (!hasTelemetryHomePosition)
            {
                CaptureTelemetryHomePosition();
            }

            Vector3 homeDelta = position - telemetryHomePosition;
            HomeDistanceMeters = new Vector2(homeDelta.x, homeDelta.z).magnitude;
            DroneMeanSeaLevelMeters = WorldHeightToMeanSeaLevel(position.y);
            WorldPositionToCoordinates(
                position,
                georeferenceWorldOrigin,
                originLatitudeDegrees,
                originLongitudeDegrees,
                out double droneLatitude,
                out double droneLongitude);
            DroneLatitudeDegrees = droneLatitude;
            DroneLongitudeDegrees = droneLongitude;

            bool hasTargetHit = false;
            float targetDistance = 0f;
            Vector3 targetWorldPosition = Vector3.zero;
            if (targetRangingEnabled && sourceCamera != null)
            {
                Ray centerRay = sourceCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                // The ray uses the viewport-centre direction but starts at the camera position, so
                // the range is measured from the camera itself.
                Ray targetRay = new Ray(sourceCamera.transform.position, centerRay.direction);
                hasTargetHit = TryGetNearestTelemetryHit(
                    targetRay,
                    maximumTargetDistance,
                    targetLayers,
                    telemetryTargetHits,
                    ref targetBufferWarningIssued,
                    "target",
                    out targetDistance,
                    out targetWorldPosition);
            }

            HasTargetWorldPosition = hasTargetHit;
            TargetWorldPosition = targetWorldPosition;
            // On a miss, the target sea level, latitude and longitude keep their previous values;
            // readers must check HasTargetWorldPosition first.
            if (hasTargetHit)
            {
                TargetMeanSeaLevelMeters = WorldHeightToMeanSeaLevel(targetWorldPosition.y);
                WorldPositionToCoordinates(
                    targetWorldPosition,
                    georeferenceWorldOrigin,
                    originLatitudeDegrees,
                    originLongitudeDegrees,
                    out double targetLatitude,
                    out double targetLongitude);
                TargetLatitudeDegrees = targetLatitude;
                TargetLongitudeDegrees = targetLongitude;
            }

            // Only the distance is kept from the downward ray; the hit point is discarded.
            Ray aglRay = new Ray(position, Vector3.down);
            bool hasAglHit = TryGetNearestTelemetryHit(
                aglRay,
                maximumAglDistance,
                groundLayers,
                telemetryAglHits,
                ref aglBufferWarningIssued,
                "AGL",
                out float aglDistance,
                out _);

            Current = new DroneTelemetrySnapshot(
                heading,
                horizontalSpeed,
                verticalSpeed,
                hasTargetHit,
                targetDistance,
                hasAglHit,
                aglDistance);
        }

        /// <summary>
        /// Degrees clockwise from world +z seen from above; for example, a forward of (1, 0, 0)
        /// gives 90 and (0, 0, -1) gives 180. A near-vertical forward returns the wrapped fallback.
        /// </summary>
        public static float CalculateHeading(Vector3 forward, float fallbackHeading)
        {
            Vector3 projected = Vector3.ProjectOnPlane(forward, Vector3.up);
            if (projected.sqrMagnitude < HeadingProjectionThreshold)
            {
                return Mathf.Repeat(fallbackHeading, 360f);
            }

            projected.Normalize();
            float heading = Mathf.Atan2(projected.x, projected.z) * Mathf.Rad2Deg;
            return Mathf.Repeat(heading, 360f);
        }

        /// <summary>
        /// Flat-earth approximation that treats each degree of latitude as 111320 units of z and
        /// shrinks the longitude scale by the cosine of the origin latitude. For example, z =
        /// 1113.2 adds 0.01 degree of latitude, and at origin latitude 60 each degree of longitude
        /// spans 55660 units of x.
        /// </summary>
        public static void WorldPositionToCoordinates(
            Vector3 worldPosition,
            Vector3 worldOrigin,
            double originLatitude,
            double originLongitude,
            out double latitude,
            out double longitude)
        {
            Vector3 delta = worldPosition - worldOrigin;
            latitude = originLatitude + delta.z / 111320d;
            double metersPerDegreeLongitude = 111320d * Math.Cos(originLatitude * Math.PI / 180d);
            longitude = originLongitude + (Math.Abs(metersPerDegreeLongitude) > 0.000001d
                ? delta.x / metersPerDegreeLongitude
                : 0d);
        }

        /// <summary>
        /// Returns the closest hit that is not part of the drone, or false with a distance of 0
        /// when every hit was on the drone or nothing was hit.
        /// </summary>
        private bool TryGetNearestTelemetryHit(
            Ray ray,
            float maximumDistance,
            LayerMask layers,
            RaycastHit[] buffer,
            ref bool saturationWarningIssued,
            string queryName,
            out float nearestDistance,
            out Vector3 nearestPoint)
        {
            nearestDistance = float.PositiveInfinity;
            nearestPoint = Vector3.zero;
            int hitCount = Physics.RaycastNonAlloc(
                ray,
                buffer,
                maximumDistance,
                layers,
                QueryTriggerInteraction.Ignore);
            // A full buffer means further hits may have been dropped, possibly including the
            // nearest one, so a single warning is logged per query kind.
            if (hitCount == buffer.Length && !saturationWarningIssued)
            {
                saturationWarningIssued = true;
                Debug.LogWarningFormat(
                    this,
                    "Drone telemetry {0} hit buffer is full ({1}). Increase telemetry hit buffer capacity for dense scenes.",
                    queryName,
                    buffer.Length);
            }

            // RaycastNonAlloc does not sort its results, so every hit is scanned for the smallest
            // distance.
            for (int hitIndex = 0; hitIndex < hitCount; hitIndex++)
            {
                Collider collider = buffer[hitIndex].collider;
                if (collider == null || IsDroneOwned(collider.transform))
                {
                    continue;
                }

                float distance = buffer[hitIndex].distance;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestPoint = buffer[hitIndex].point;
                }
            }

            if (float.IsPositiveInfinity(nearestDistance))
            {
                nearestDistance = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the root itself and any descendant as part of the drone.
        /// </summary>
        private bool IsDroneOwned(Transform candidate)
        {
            return droneRoot != null && (candidate == droneRoot || candidate.IsChildOf(droneRoot));
        }

        /// <summary>
        /// Reallocates either buffer only when its length differs from the clamped capacity, so
        /// repeated calls with an unchanged setting do not allocate.
        /// </summary>
        private void EnsureTelemetryBuffers()
        {
            int capacity = Mathf.Max(MinimumTelemetryBufferCapacity, telemetryHitBufferCapacity);
            if (telemetryTargetHits == null || telemetryTargetHits.Length != capacity)
            {
                telemetryTargetHits = new RaycastHit[capacity];
            }

            if (telemetryAglHits == null || telemetryAglHits.Length != capacity)
            {
                telemetryAglHits = new RaycastHit[capacity];
            }
        }

        /// <summary>
        /// Seeds the previous position with the current one, so the first sample does not compute
        /// speed from the world origin. It also seeds the fallback heading and clears the snapshot.
        /// </summary>
        private void InitializeTelemetryPosition()
        {
            ResolveSources();
            hasPreviousTelemetryPosition = droneRoot != null;
            telemetryPreviousPosition = hasPreviousTelemetryPosition ? droneRoot.position : Vector3.zero;
            lastValidHeading = droneRoot != null ? CalculateHeading(droneRoot.forward, 0f) : 0f;
            Current = default;
        }

        private void CaptureTelemetryHomePosition()
        {
            ResolveSources();
            hasTelemetryHomePosition = droneRoot != null;
            telemetryHomePosition = hasTelemetryHomePosition ? droneRoot.position : Vector3.zero;
        }

        /// <summary>
        /// For example, with a world-zero sea level of 18 and an origin y of 0, a world height of
        /// 10 gives 28.
        /// </summary>
        private float WorldHeightToMeanSeaLevel(float worldY)
        {
            return worldZeroMeanSeaLevelMeters + worldY - georeferenceWorldOrigin.y;
        }

        /// <summary>
        /// Turning recognition off hides every frame at once instead of waiting for the next
        /// LateUpdate.
        /// </summary>
        public void SetRecognitionEnabled(bool enabled)
        {
            recognitionEnabled = enabled;
            SetToggleWithoutNotify(recognitionToggle, enabled);
            if (!enabled)
            {
                HideAllRecognitionFrames();
            }
        }

        /// <summary>
        /// An assigned render texture takes priority; the image's texture is used only when it is a
        /// RenderTexture.
        /// </summary>
        private void ResolveMiniMapReferences()
        {
            if (miniMapTexture == null && miniMapImage != null)
            {
                miniMapTexture = miniMapImage.texture as RenderTexture;
            }
        }

        /// <summary>
        /// Builds an orthographic top-down camera that renders into the mini-map texture, skipping
        /// the UI layer, at depth -100. It runs only when there is a texture and no existing
        /// camera.
        /// </summary>
        private void CreateMiniMapCamera()
        {
            if (miniMapCamera != null || miniMapTexture == null)
            {
                return;
            }

            GameObject cameraObject = new GameObject(
                "Drone Mini Map Camera",
                typeof(Camera),
                typeof(ThermalVisionExcludedCamera));
            // DontSave keeps the generated camera out of saved scenes.
            cameraObject.hideFlags = HideFlags.DontSave;
            miniMapCamera = cameraObject.GetComponent<Camera>();
            miniMapCamera.orthographic = true;
            miniMapCamera.orthographicSize = miniMapViewRadiusMeters;
            miniMapCamera.clearFlags = CameraClearFlags.SolidColor;
            miniMapCamera.backgroundColor = miniMapBackgroundColor;
            miniMapCamera.nearClipPlane = 0.1f;
            miniMapCamera.farClipPlane = CalculateMiniMapFarClipPlane(miniMapCameraHeightMeters, 0f);
            miniMapCamera.depth = -100f;
            miniMapCamera.allowHDR = false;
            miniMapCamera.allowMSAA = false;
            miniMapCamera.useOcclusionCulling = false;
            miniMapCamera.targetTexture = miniMapTexture;
            int uiLayer = LayerMask.NameToLayer("UI");
            miniMapCamera.cullingMask = uiLayer >= 0 ? ~(1 << uiLayer) : ~0;

            // The image shows the texture untinted and does not take pointer raycasts, so touches
            // pass through the map.
            if (miniMapImage != null)
            {
                miniMapImage.texture = miniMapTexture;
                miniMapImage.color = Color.white;
                miniMapImage.raycastTarget = false;
            }
        }

        /// <summary>
        /// Keeps the mini-map camera a fixed height above the drone and looking straight down with
        /// world +z at the top, then rotates the drone marker by the heading and places the target
        /// marker.
        /// </summary>
        private void UpdateMiniMap()
        {
            if (droneRoot == null)
            {
                return;
            }

            Vector3 dronePosition = droneRoot.position;
            if (miniMapCamera != null)
            {
                // Without a ground hit, height above the georeference origin stands in, so the far
                // plane still reaches below the drone.
                float heightAboveGround = Current.HasAgl
                    ? Current.AglMeters
                    : Mathf.Max(0f, dronePosition.y - georeferenceWorldOrigin.y);
                miniMapCamera.orthographicSize = miniMapViewRadiusMeters;
                miniMapCamera.farClipPlane = CalculateMiniMapFarClipPlane(
                    miniMapCameraHeightMeters,
                    heightAboveGround);
                miniMapCamera.backgroundColor = miniMapBackgroundColor;
                miniMapCamera.transform.SetPositionAndRotation(
                    new Vector3(dronePosition.x, dronePosition.y + miniMapCameraHeightMeters, dronePosition.z),
                    Quaternion.Euler(90f, 0f, 0f));
            }

            if (miniMapDroneMarker != null)
            {
                miniMapDroneMarker.rectTransform.anchoredPosition = Vector2.zero;
                miniMapDroneMarker.rectTransform.localEulerAngles = new Vector3(0f, 0f, 180f - Current.HeadingDegrees);
            }

            UpdateMiniMapTargetMarker(dronePosition);
        }

        /// <summary>
        /// Twice the camera height plus the drone's height above ground; for example, a 40 m camera
        /// over a drone 25 m up gives 105.
        /// </summary>
        public static float CalculateMiniMapFarClipPlane(float cameraHeightMeters, float heightAboveGroundMeters)
        {
            float cameraHeight = Mathf.Max(0.1f, cameraHeightMeters);
            float heightAbove = Mathf.Max(0f, heightAboveGroundMeters);
            return cameraHeight * 2f + heightAbove;
        }

        /// <summary>
        /// Scales the target's x and z offset from the drone by the map rect per view diameter. For
        /// example, a radius of 18 on a 200-pixel-wide map puts a target 9 m east 50 pixels right,
        /// and farther targets are pinned inside the edge by the marker's half-size.
        /// </summary>
        private void UpdateMiniMapTargetMarker(Vector3 dronePosition)
        {
            if (miniMapTargetMarker == null)
            {
                return;
            }

            bool targetVisible = TargetRangingEnabled && HasTargetWorldPosition;
            SetActive(miniMapTargetMarker.gameObject, targetVisible);
            if (!targetVisible || miniMapImage == null)
            {
                return;
            }

            Vector3 relative = TargetWorldPosition - dronePosition;
            Rect rect = miniMapImage.rectTransform.rect;
            float viewDiameter = Mathf.Max(0.01f, miniMapViewRadiusMeters * 2f);
            Vector2 anchored = new Vector2(
                relative.x / viewDiameter * rect.width,
                relative.z / viewDiameter * rect.height);
            float markerRadius = Mathf.Max(
                miniMapTargetMarker.rectTransform.rect.width,
                miniMapTargetMarker.rectTransform.rect.height) * 0.5f;
            anchored.x = Mathf.Clamp(anchored.x, -rect.width * 0.5f + markerRadius, rect.width * 0.5f - markerRadius);
            anchored.y = Mathf.Clamp(anchored.y, -rect.height * 0.5f + markerRadius, rect.height * 0.5f - markerRadius);
            miniMapTargetMarker.rectTransform.anchoredPosition = anchored;
            miniMapTargetMarker.rectTransform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Finds the canvas once, then reuses an existing RecognitionOverlay child or creates a
        /// full-stretch one as the last sibling, so the frames draw above the other HUD elements.
        /// </summary>
        private void EnsureRecognitionOverlay()
        {
            if (rootCanvas == null)
            {
                rootCanvas = GetComponentInParent<Canvas>();
            }

            if (recognitionOverlayRoot != null)
            {
                return;
            }

            Transform existing = transform.Find("RecognitionOverlay");
            if (existing != null)
            {
                recognitionOverlayRoot = existing as RectTransform;
                return;
            }

            GameObject overlayObject = new GameObject("RecognitionOverlay", typeof(RectTransform));
            recognitionOverlayRoot = overlayObject.GetComponent<RectTransform>();
            recognitionOverlayRoot.SetParent(transform, false);
            recognitionOverlayRoot.anchorMin = Vector2.zero;
            recognitionOverlayRoot.anchorMax = Vector2.one;
            recognitionOverlayRoot.offsetMin = Vector2.zero;
            recognitionOverlayRoot.offsetMax = Vector2.zero;
            recognitionOverlayRoot.SetAsLastSibling();
        }

        /// <summary>
        /// Hides every frame and then re-shows one for each active target whose bounds are known,
        /// visible by raycast and large enough on screen, so targets that fail any check vanish
        /// within the same frame.
        /// </summary>
        private void RenderRecognitionTargets()
        {
            HideAllRecognitionFrames();
            if (!recognitionEnabled || recognitionCamera == null || recognitionOverlayRoot == null)
            {
                return;
            }

            DroneRecognitionTarget.CopyActiveTargets(recognitionTargets);
            for (int targetIndex = 0; targetIndex < recognitionTargets.Count; targetIndex++)
            {
                DroneRecognitionTarget target = recognitionTargets[targetIndex];
                if (!target.TryGetWorldBounds(out Bounds bounds))
                {
                    continue;
                }

                if (!IsRecognitionTargetVisible(target, bounds))
                {
                    continue;
                }

                if (!TryProjectRecognitionBounds(bounds, out Vector2 localMin, out Vector2 localMax))
                {
                    continue;
                }

                RecognitionFrame frame = GetOrCreateRecognitionFrame(target);
                frame.SetRect(localMin, localMax, GetRecognitionLineThickness(), recognitionFrameColor);
            }
        }

        /// <summary>
        /// The target counts as visible as soon as any of the five samples has a clear or
        /// self-owned line of sight from the camera.
        /// </summary>
        private bool IsRecognitionTargetVisible(DroneRecognitionTarget target, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents * RecognitionSampleInset;
            recognitionVisibilitySamples[0] = center;
            recognitionVisibilitySamples[1] = center + Vector3.up * extents.y;
            recognitionVisibilitySamples[2] = center - Vector3.up * extents.y;
            recognitionVisibilitySamples[3] = center - Vector3.right * extents.x;
            recognitionVisibilitySamples[4] = center + Vector3.right * extents.x;

            Vector3 rayOrigin = recognitionCamera.transform.position;
            for (int sampleIndex = 0; sampleIndex < recognitionVisibilitySamples.Length; sampleIndex++)
            {
                if (IsRecognitionSampleVisible(target, rayOrigin, recognitionVisibilitySamples[sampleIndex]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A ray with no hits means nothing on the occlusion layers is in the way; otherwise the
        /// nearest hit decides.
        /// </summary>
        private bool IsRecognitionSampleVisible(DroneRecognitionTarget target, Vector3 rayOrigin, Vector3 samplePoint)
        {
            Vector3 direction = samplePoint - rayOrigin;
            float distance = direction.magnitude;
            if (distance <= Mathf.Epsilon)
            {
                return true;
            }

            int hitCount = Physics.RaycastNonAlloc(
                rayOrigin,
                direction / distance,
                recognitionRaycastHits,
                distance + RecognitionRayEndTolerance,
                recognitionOcclusionLayers,
                QueryTriggerInteraction.Ignore);
            if (hitCount == 0)
            {
                return true;
            }

            // The non-alloc results are unordered, so the closest hit is found by scanning.
            RaycastHit closestHit = recognitionRaycastHits[0];
            for (int hitIndex = 1; hitIndex < hitCount; hitIndex++)
            {
                if (recognitionRaycastHits[hitIndex].distance < closestHit.distance)
                {
                    closestHit = recognitionRaycastHits[hitIndex];
                }
            }

            // Visible only when the nearest collider passes the target's own Owns check; any other
            // collider in front means occlusion.
            return target.Owns(closestHit.transform);
        }

        /// <summary>
        /// Projects all eight bounds corners to screen space and keeps their bounding rectangle.
        /// The box is rejected if any corner is behind the near plane, if it lies wholly off-screen
        /// after padding, or if it is under the minimum size once clamped; the result is then
        /// converted into overlay-local points.
        /// </summary>
        private bool TryProjectRecognitionBounds(Bounds bounds, out Vector2 localMin, out Vector2 localMax)
        {
            localMin = default;
            localMax = default;
            Vector3 center = bounds.center;
            // A bounds centre behind the near plane would project mirrored, so the target is
            // skipped.
            if (recognitionCamera.WorldToScreenPoint(center).z <= recognitionCamera.nearClipPlane)
            {
                return false;
            }

            Vector3 extents = bounds.extents;
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            // Bits 0, 1 and 2 of the corner index select the sign on x, y and z; for example,
            // corner 5 (binary 101) is +x, -y, +z.
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 offset = Vector3.Scale(
                    extents,
                    new Vector3(
                        (corner & 1) == 0 ? -1f : 1f,
                        (corner & 2) == 0 ? -1f : 1f,
                        (corner & 4) == 0 ? -1f : 1f));
                Vector3 worldPoint = center + offset;
                Vector3 screenPoint = recognitionCamera.WorldToScreenPoint(worldPoint);
                if (screenPoint.z <= recognitionCamera.nearClipPlane)
                {
                    return false;
                }

                min = Vector2.Min(min, screenPoint);
                max = Vector2.Max(max, screenPoint);
            }

            min -= Vector2.one * recognitionScreenPadding;
            max += Vector2.one * recognitionScreenPadding;
            if (max.x < 0f || max.y < 0f || min.x > Screen.width || min.y > Screen.height)
            {
                return false;
            }

            min.x = Mathf.Clamp(min.x, 0f, Screen.width);
            min.y = Mathf.Clamp(min.y, 0f, Screen.height);
            max.x = Mathf.Clamp(max.x, 0f, Screen.width);
            max.y = Mathf.Clamp(max.y, 0f, Screen.height);
            if (max.x - min.x < MinimumRecognitionScreenSize ||
                max.y - min.y < MinimumRecognitionScreenSize)
            {
                return false;
            }

            // Overlay canvases need no camera for the conversion; other render modes use the
            // canvas world camera.
            Camera canvasCamera = rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? rootCanvas.worldCamera
                : null;
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(
                       recognitionOverlayRoot,
                       min,
                       canvasCamera,
                       out localMin) &&
                   RectTransformUtility.ScreenPointToLocalPointInRectangle(
                       recognitionOverlayRoot,
                       max,
                       canvasCamera,
                       out localMax);
        }

        /// <summary>
        /// Frames are created lazily the first time a target is shown and are reused afterwards.
        /// </summary>
        private RecognitionFrame GetOrCreateRecognitionFrame(DroneRecognitionTarget target)
        {
            if (recognitionFrames.TryGetValue(target, out RecognitionFrame frame))
            {
                return frame;
            }

            frame = new RecognitionFrame(recognitionOverlayRoot, target.name);
            recognitionFrames.Add(target, frame);
            return frame;
        }

        /// <summary>
        /// Divides by the canvas scale factor so the line keeps the configured thickness in screen
        /// pixels; for example, 2 pixels at scale 2 becomes 1 canvas unit.
        /// </summary>
        private float GetRecognitionLineThickness()
        {
            float canvasScale = rootCanvas != null ? Mathf.Max(0.01f, rootCanvas.scaleFactor) : 1f;
            return recognitionLineThickness / canvasScale;
        }

        private void HideAllRecognitionFrames()
        {
            foreach (RecognitionFrame frame in recognitionFrames.Values)
            {
                frame.SetVisible(false);
            }
        }

        private T FindComponent<T>(string path) where T : Component
        {
            Transform target = transform.Find(path);
            return target != null ? target.GetComponent<T>() : null;
        }

        private GameObject FindObject(string path)
        {
            Transform target = transform.Find(path);
            return target != null ? target.gameObject : null;
        }

        /// <summary>
        /// For example, a value of 12.345 with unit "m" gives "12.3m"; an invalid reading gives
        /// "--".
        /// </summary>
        public static string FormatMeasurement(bool valid, float value, string unit)
        {
            if (!valid)
            {
                return "--";
            }

            return value.ToString("0.0", CultureInfo.InvariantCulture) + unit;
        }

        /// <summary>
        /// Speeds under 0.05 in magnitude print as zero, so -0.03 shows "0.0m/s" instead of
        /// "-0.0m/s".
        /// </summary>
        public static string FormatSpeed(float value)
        {
            float displayed = Mathf.Abs(value) < 0.05f ? 0f : value;
            return displayed.ToString("0.0", CultureInfo.InvariantCulture) + "m/s";
        }

        /// <summary>
        /// Rounds to the nearest quarter turn; for example, 100 gives "E", and 350 rounds to 4,
        /// which wraps to "N".
        /// </summary>
        public static string HeadingCardinal(float heading)
        {
            int sector = Mathf.RoundToInt(Mathf.Repeat(heading, 360f) / 90f) % EnglishCardinalNames.Length;
            return EnglishCardinalNames[sector];
        }

        /// <summary>
        /// The hemisphere letter replaces the sign; for example, -121.5 with 'E' and 'W' gives
        /// "121.50000W".
        /// </summary>
        private static string FormatCoordinate(bool valid, double value, char positiveSuffix, char negativeSuffix)
        {
            if (!valid)
            {
                return "--";
            }

            char suffix = value >= 0d ? positiveSuffix : negativeSuffix;
            return Math.Abs(value).ToString("0.00000", CultureInfo.InvariantCulture) + suffix;
        }

        private static void SetText(Text target, string value)
        {
            if (target != null)
            {
                target.text = value;
            }
        }

        /// <summary>
        /// Calls SetActive only when the state actually changes.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null && target.activeSelf != active)
            {
                target.SetActive(active);
            }
        }

        /// <summary>
        /// Changes the toggle without invoking onValueChanged, so the Apply handlers can sync their
        /// own toggle without recursing.
        /// </summary>
        private static void SetToggleWithoutNotify(Toggle target, bool value)
        {
            if (target != null && target.isOn != value)
            {
                target.SetIsOnWithoutNotify(value);
            }
        }

        /// <summary>
        /// A rectangle outline made of four thin images under one centre-anchored root. Because its
        /// anchors sit at the overlay centre, the overlay-local points line up when the overlay's
        /// pivot is centred, as it is on the overlay this class creates.
        /// </summary>
        private sealed class RecognitionFrame
        {
            private readonly RectTransform root;
            private readonly Image[] edges;

            public RecognitionFrame(RectTransform parent, string targetName)
            {
                GameObject frameObject = new GameObject(
                    "RecognitionFrame - " + targetName,
                    typeof(RectTransform));
                root = frameObject.GetComponent<RectTransform>();
                root.SetParent(parent, false);
                root.anchorMin = new Vector2(0.5f, 0.5f);
                root.anchorMax = new Vector2(0.5f, 0.5f);
                root.pivot = new Vector2(0.5f, 0.5f);

                edges = new[]
                {
                    CreateEdge(root, "Top"),
                    CreateEdge(root, "Bottom"),
                    CreateEdge(root, "Left"),
                    CreateEdge(root, "Right")
                };
            }

            /// <summary>
            /// Positions the root at the midpoint of min and max with their difference as its size,
            /// shows it, and lays out the four edges.
            /// </summary>
            public void SetRect(Vector2 min, Vector2 max, float thickness, Color color)
            {
                Vector2 size = max - min;
                root.anchoredPosition = (min + max) * 0.5f;
                root.sizeDelta = size;
                root.gameObject.SetActive(true);

                ConfigureHorizontalEdge(edges[0].rectTransform, true, thickness);
                ConfigureHorizontalEdge(edges[1].rectTransform, false, thickness);
                ConfigureVerticalEdge(edges[2].rectTransform, false, thickness);
                ConfigureVerticalEdge(edges[3].rectTransform, true, thickness);
                for (int index = 0; index < edges.Length; index++)
                {
                    edges[index].color = color;
                }
            }

            /// <summary>
            /// Toggles the root only on a state change, so hiding every frame does not repeatedly
            /// call SetActive.
            /// </summary>
            public void SetVisible(bool visible)
            {
                if (root.gameObject.activeSelf != visible)
                {
                    root.gameObject.SetActive(visible);
                }
            }

            /// <summary>
            /// Edges ignore raycasts so the frames never block HUD input.
            /// </summary>
            private static Image CreateEdge(RectTransform parent, string name)
            {
                GameObject edgeObject = new GameObject(
                    name,
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image));
                RectTransform rect = edgeObject.GetComponent<RectTransform>();
                rect.SetParent(parent, false);
                Image image = edgeObject.GetComponent<Image>();
                image.color = Color.white;
                image.raycastTarget = false;
                return image;
            }

            /// <summary>
            /// Stretches across the full width at the top or bottom and is shifted inward by half
            /// its thickness, so the line is drawn inside the box.
            /// </summary>
            private static void ConfigureHorizontalEdge(RectTransform edge, bool top, float thickness)
            {
                float y = top ? 1f : 0f;
                edge.anchorMin = new Vector2(0f, y);
                edge.anchorMax = new Vector2(1f, y);
                edge.pivot = new Vector2(0.5f, 0.5f);
                edge.anchoredPosition = new Vector2(0f, top ? -thickness * 0.5f : thickness * 0.5f);
                edge.sizeDelta = new Vector2(0f, thickness);
            }

            /// <summary>
            /// Stretches the full height at the left or right and is shifted inward by half its
            /// thickness, so the line is drawn inside the box.
            /// </summary>
            private static void ConfigureVerticalEdge(RectTransform edge, bool right, float thickness)
            {
                float x = right ? 1f : 0f;
                edge.anchorMin = new Vector2(x, 0f);
                edge.anchorMax = new Vector2(x, 1f);
                edge.pivot = new Vector2(0.5f, 0.5f);
                edge.anchoredPosition = new Vector2(right ? -thickness * 0.5f : thickness * 0.5f, 0f);
                edge.sizeDelta = new Vector2(thickness, 0f);
            }
        }
    }
}
