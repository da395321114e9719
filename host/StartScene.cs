/*
 * Builds the Start scene in code and loads it through the stub scene registry. Load registers
 * Build as the scene's factory and asks the registry to load it. Build creates every root object
 * inactive, adds and wires the components, then activates the roots in the order they were
 * created. The small builders nest UI objects under the canvas with RectTransforms, and each
 * dialog builder deactivates its own object, so those dialogs stay hidden after the roots wake.
 * The dialogs and toast are built before the login view because BuildLogin copies their references
 * from the scene.
 */
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The Start scene as the engine would load it: a GameManager, the server setting, the main
    /// camera with its rocker, the intro timeline, and the StartView with the login screen and
    /// its register, reset, activation and confirm dialogs. Objects are built inactive and woken
    /// together, as a scene load wakes them after their references are set.
    /// </summary>
    public class StartScene
    {
        /// <summary>
        /// Registry key under which Load registers the scene and then loads it.
        /// </summary>
        public const string Name = "Start";

        public GameManager gameManager;
        public Camera camera;
        public PlayableDirector director;
        public StartView startView;
        public LoginView loginView;
        public RegisterView registerView;
        public ResetPwdView resetPwdView;
        public UserActiveView userActiveView;
        public ToastView toastView;
        public LoadingView loadingView;

        /// <summary>Registers the scene (build index 0), loads it and returns what it holds.</summary>
        public static StartScene Load(bool useNetwork)
        {
            StartScene scene = null;
            // The lambda assigns the outer variable, so Load returns the instance only if the
            // registry has run the factory by the time Stubs.Scenes.Load returns; otherwise the
            // result is null.
            Stubs.Scenes.Register(Name, () => scene = Build(useNetwork));
            Stubs.Scenes.Load(Name);
            return scene;
        }

        public static StartScene Build(bool useNetwork)
        {
            var s = new StartScene();
            var roots = new System.Collections.Generic.List<GameObject>();
            // Local helper for top-level objects: each starts inactive and is remembered, so the
            // final loop can wake them all at once after their fields are set.
            GameObject Root(string name)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                roots.Add(go);
                return go;
            }

            var manager = Root("GameManager");
            s.gameManager = manager.AddComponent<GameManager>();
            s.gameManager.useNetwork = useNetwork;
            // Set by reflection rather than directly; SetField searches base classes too and does
            // nothing if no field of that name exists.
            SetField(s.gameManager, "_isDontDestroyOnLoad", true);
            Root("RequestConfig").AddComponent<RequestConfig>();

            var cameraGo = Root("Main Camera");
            // The MainCamera tag lets Camera.main find this camera.
            cameraGo.tag = "MainCamera";
            s.camera = cameraGo.AddComponent<Camera>();
            cameraGo.AddComponent<CameraRocker>();
            cameraGo.transform.position = new Vector3(0, 1.5f, -10);

            var timeline = Root("Timeline");
            s.director = timeline.AddComponent<PlayableDirector>();
            s.director.playableAsset = ScriptableObject.CreateInstance<PlayableAsset>();
            // Gives the intro timeline a two-second length for the director to play.
            s.director.playableAsset.duration = 2.0;

            // The EventSystem and the canvas's GraphicRaycaster are what let the buttons and
            // fields receive pointer input.
            Root("EventSystem").AddComponent<EventSystem>();
            var canvas = Root("Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            canvas.AddComponent<GraphicRaycaster>();
            var ui = canvas.transform;

            var start = Ui("StartView", ui);
            s.startView = start.AddComponent<StartView>();
            s.startView.loopVideo = Ui("LoopVideo", start.transform);
            s.startView.startVideo = Ui("StartVideo", start.transform);
            s.startView.trailGo = Ui("Trail", start.transform);
            // The trail clears its own active flag, so it stays hidden even after the canvas and
            // StartView wake.
            s.startView.trailGo.SetActive(false);
            var startBtn = ButtonWith("StartButton", start.transform, "开始");
            // CustomButton goes on the same object as the Button that ButtonWith made.
            s.startView.startBtn = startBtn.gameObject.AddComponent<CustomButton>();

            s.loadingView = BuildLoading(ui);
            // Hidden before the roots wake, so the loading screen does not appear at start.
            s.loadingView.gameObject.SetActive(false);
            s.startView.loadingView = s.loadingView;

            s.toastView = BuildToast(ui);
            s.registerView = BuildRegister(ui);
            s.resetPwdView = BuildReset(ui);
            s.userActiveView = BuildActive(ui);
            // Built after the dialogs and toast because BuildLogin reads their references from s.
            s.loginView = BuildLogin(ui, s);
            s.startView.loginView = s.loginView;

            // Waking happens only here, in creation order, once every reference above is assigned.
            foreach (var go in roots) go.SetActive(true);
            return s;
        }

        // ---- the screens ----
        private static LoginView BuildLogin(Transform parent, StartScene s)
        {
            var go = Ui("LoginView", parent);
            var v = go.AddComponent<LoginView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.exitBtn = ButtonWith("Exit", go.transform, "退出");
            v.usernameIF = Field("Username", go.transform, InputField.ContentType.EmailAddress);
            v.passwordIF = Field("Password", go.transform, InputField.ContentType.Password);
            v.loginButton = ButtonWith("Login", go.transform, "登录");
            v.registerButton = ButtonWith("Register", go.transform, "注册");
            v.ResetButton = ButtonWith("Reset", go.transform, "忘记密码");
            v.cacheToggle = ToggleWith("RememberPassword", go.transform);
            v.passwordCharToggle = ToggleWith("ShowPassword", go.transform);
            v.loginError = Label("LoginError", go.transform, "");
            v.registerView = s.registerView;
            v.resetPwdView = s.resetPwdView;
            v.userActiveView = s.userActiveView;
            v.toastView = s.toastView;
            return v;
        }

        private static RegisterView BuildRegister(Transform parent)
        {
            var go = Ui("RegisterView", parent);
            var v = go.AddComponent<RegisterView>();
            v.usernameIF = Field("Username", go.transform, InputField.ContentType.EmailAddress);
            v.passwordIF = Field("Password", go.transform, InputField.ContentType.Password);
            v.verificationCodeIF = Field("VerificationCode", go.transform, InputField.ContentType.IntegerNumber);
            v.activeCodeGO = Ui("ActiveCode", go.transform);
            v.activeCodeIF = Field("ActiveCodeField", v.activeCodeGO.transform, InputField.ContentType.Alphanumeric);
            v.sendBtn = ButtonWith("Send", go.transform, "发送验证码");
            // includeInactive is true because the whole hierarchy is still inactive during
            // building, and the lookup would otherwise skip the inactive child.
            v.sendBtnLabel = v.sendBtn.GetComponentInChildren<Text>(true);
            v.confirmBtn = ButtonWith("Confirm", go.transform, "注册");
            v.cancelButton = ButtonWith("Cancel", go.transform, "取消");
            v.registerError = Label("RegisterError", go.transform, "");
            v.hidDeviceActivePanel = Ui("HidPanel", go.transform);
            v.hidDeviceActiveConfirmBtn = ButtonWith("HidConfirm", v.hidDeviceActivePanel.transform, "确定");
            // Clears its own active flag, so the dialog stays hidden when the canvas wakes.
            go.SetActive(false);
            return v;
        }

        private static ResetPwdView BuildReset(Transform parent)
        {
            var go = Ui("ResetPwdView", parent);
            var v = go.AddComponent<ResetPwdView>();
            v.usernameCodeIF = Field("Username", go.transform, InputField.ContentType.EmailAddress);
            v.passwordCodeIF = Field("Password", go.transform, InputField.ContentType.Password);
            v.verificationCodeIF = Field("VerificationCode", go.transform, InputField.ContentType.IntegerNumber);
            v.sendBtn = ButtonWith("Send", go.transform, "发送验证码");
            v.sendBtnLabel = v.sendBtn.GetComponentInChildren<Text>(true);
            v.confirmBtn = ButtonWith("Confirm", go.transform, "确定");
            v.cancelButton = ButtonWith("Cancel", go.transform, "取消");
            v.registerError = Label("Error", go.transform, "");
            go.SetActive(false);
            return v;
        }

        private static UserActiveView BuildActive(Transform parent)
        {
            var go = Ui("UserActiveView", parent);
            var v = go.AddComponent<UserActiveView>();
            v.activeCodeIF = Field("ActiveCode", go.transform, InputField.ContentType.Alphanumeric);
            v.confirmBtn = ButtonWith("Confirm", go.transform, "激活");
            v.cancelButton = ButtonWith("Cancel", go.transform, "取消");
            v.activeError = Label("Error", go.transform, "");
            v.hidDeviceActivePanel = Ui("HidPanel", go.transform);
            v.hidDeviceActiveConfirmBtn = ButtonWith("HidConfirm", v.hidDeviceActivePanel.transform, "确定");
            go.SetActive(false);
            return v;
        }

        private static ToastView BuildToast(Transform parent)
        {
            var go = Ui("ToastView", parent);
            var v = go.AddComponent<ToastView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.content = Ui("Content", go.transform).transform;
            // The title starts with a default prompt.
            v.titleLabel = Label("Title", v.content, "确定退出吗？");
            v.confirmButton = ButtonWith("Confirm", v.content, "确定");
            v.cancelButton = ButtonWith("Cancel", v.content, "取消");
            v.confirmLabel = v.confirmButton.GetComponentInChildren<Text>(true);
            v.cancelLabel = v.cancelButton.GetComponentInChildren<Text>(true);
            go.SetActive(false);
            return v;
        }

        private static LoadingView BuildLoading(Transform parent)
        {
            var go = Ui("LoadingView", parent);
            var v = go.AddComponent<LoadingView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.progressText = Label("Progress", go.transform, "0%");
            v.progressBar = Ui("ProgressBar", go.transform).AddComponent<Slider>();
            return v;
        }

        // ---- building blocks ----
        private static GameObject Ui(string name, Transform parent)
        {
            // Created with a RectTransform so it lays out as UI; SetParent with worldPositionStays
            // false keeps its local values instead of preserving a world position.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Text Label(string name, Transform parent, string text)
        {
            var label = Ui(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        private static Button ButtonWith(string name, Transform parent, string text)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            // The caption is a child Text named Text, which is what the
            // GetComponentInChildren<Text> lookups on buttons find.
            Label("Text", go.transform, text);
            return button;
        }

        private static Toggle ToggleWith(string name, Transform parent)
        {
            var go = Ui(name, parent);
            var toggle = go.AddComponent<Toggle>();
            // Starts unchecked; the Checkmark image is the graphic the toggle shows when it is on.
            toggle.isOn = false;
            toggle.graphic = Ui("Checkmark", go.transform).AddComponent<Image>();
            return toggle;
        }

        private static InputField Field(string name, Transform parent, InputField.ContentType type)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var field = go.AddComponent<InputField>();
            field.textComponent = Label("Text", go.transform, "");
            // The placeholder shows the field's own object name, for example Username.
            field.placeholder = Label("Placeholder", go.transform, name);
            field.contentType = type;
            return field;
        }

        private static void SetField(object target, string name, object value)
        {
            // Walks from the runtime type up through base types, because GetField does not return
            // private fields declared on a base class. The first match is set and the loop ends;
            // no match leaves the target unchanged.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
        }
    }
}
