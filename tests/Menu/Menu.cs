/*
 * Builds Unity UI objects in code and fills the public fields of menu views, a VR popup, a toast,
 * a loading view and the game manager, so tests can drive those components without a scene. Every
 * builder goes through Ui, which creates a RectTransform object and parents it without keeping
 * world position. The larger builders nest Label and Btn objects under their roots. Toast and
 * Loading leave their roots inactive, and Manager sets up its singleton before activating it and
 * then steps the player once.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Menu
{
    /// <summary>Builds the Main scene's pieces with the references the scene would hold.</summary>
    public static class Menu
    {
        public static GameObject Ui(string name, Transform parent = null)
        {
            // The RectTransform is added at creation, so any object built here can be cast to
            // RectTransform, as the mode view tests do.
            var go = new GameObject(name, typeof(RectTransform));
            // False keeps the local position, rotation and scale as created; a null parent leaves
            // the object at the scene root.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static Text Label(string name, Transform parent) => Ui(name, parent).AddComponent<Text>();

        public static Button Btn(string name, Transform parent)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            Label("Text", go.transform);
            return b;
        }

        public static CustomButton Custom(string name, Transform parent, int index = 0)
        {
            var c = Btn(name, parent).gameObject.AddComponent<CustomButton>();
            // The index tells menu buttons apart; MainMenu gives button i index i to pair it with
            // sub-view i.
            c.index = index;
            return c;
        }

        public static Dropdown Drop(string name, Transform parent, params string[] options)
        {
            var go = Ui(name, parent);
            var d = go.AddComponent<Dropdown>();
            d.captionText = Label("Caption", go.transform);
            // Any existing options are replaced, so option i is the i-th string given;
            // RefreshShownValue then writes the current value's text into the caption.
            d.options = new List<Dropdown.OptionData>();
            foreach (var o in options) d.options.Add(new Dropdown.OptionData(o));
            d.RefreshShownValue();
            return d;
        }

        public static List<GameObject> Models(Transform parent, int count)
        {
            var list = new List<GameObject>();
            for (int i = 0; i < count; i++) list.Add(Ui("Model" + i, parent));
            return list;
        }

        public static List<Sprite> Sprites(int count)
        {
            var list = new List<Sprite>();
            // Each sprite gets its own 2x2 texture, so every entry is a distinct object and
            // Assert.Same can tell which one a view picked.
            for (int i = 0; i < count; i++) list.Add(Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));
            return list;
        }

        /// <summary>The VR popup: the code panel, the open panel with its button, close and the error line.</summary>
        public static VRPopView VrPopup(Transform parent, PortableVR.PortableVRRig rig = null)
        {
            var go = Ui("VRPopView", parent);
            var view = go.AddComponent<VRPopView>();
            view.inputPanel = Ui("Input", go.transform);
            view.openPanel = Ui("Open", go.transform);
            view.activeCodeIF = Ui("Code", view.inputPanel.transform).AddComponent<InputField>();
            view.activateBtn = Btn("Activate", view.inputPanel.transform);
            view.openVrBtn = Btn("OpenVr", view.openPanel.transform);
            view.closeBtn = Btn("Close", go.transform);
            view.errorText = Label("Error", go.transform);
            view.vrModeController = rig;
            return view;
        }

        /// <summary>The DontDestroyOnLoad GameManager the Start scene leaves behind.</summary>
        public static GameManager Manager(bool useNetwork)
        {
            var go = new GameObject("GameManager");
            // The object is inactive while the component is added, so the manager's Awake waits
            // until useNetwork and the private flag below are set.
            go.SetActive(false);
            var gm = go.AddComponent<GameManager>();
            gm.useNetwork = useNetwork;
            // Reflection reaches the private instance field on the MonoSingleton<GameManager>
            // base; if the name did not match, GetField would return null and SetValue would
            // throw.
            var f = typeof(JALSALOR.Foundation.MonoSingleton<GameManager>).GetField("_isDontDestroyOnLoad",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            f.SetValue(gm, true);
            go.SetActive(true);
            Stubs.Player.Step();
            return gm;
        }

        public static ToastView Toast(Transform parent)
        {
            var go = Ui("ToastView", parent);
            var v = go.AddComponent<ToastView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.content = Ui("Content", go.transform).transform;
            v.titleLabel = Label("Title", v.content);
            v.confirmLabel = Label("ConfirmLabel", v.content);
            v.cancelLabel = Label("CancelLabel", v.content);
            v.confirmButton = Btn("Confirm", v.content);
            v.cancelButton = Btn("Cancel", v.content);
            go.SetActive(false);
            return v;
        }

        public static LoadingView Loading(Transform parent)
        {
            var go = Ui("LoadingView", parent);
            var v = go.AddComponent<LoadingView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.progressText = Label("Progress", go.transform);
            go.SetActive(false);
            return v;
        }

        /// <summary>A mode view's common parts: content, fading group, background and start button.</summary>
        public static T ModeView<T>(Transform parent, out GameObject root) where T : UIView
        {
            // Only the root and the component are made here; the content, fading group, background
            // and start button are filled in by the caller, as Common in the mode view tests does.
            root = Ui(typeof(T).Name, parent);
            return root.AddComponent<T>();
        }
    }
}
