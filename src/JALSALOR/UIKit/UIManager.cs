/*
 * Keeps a single UIManager that owns three layer windows (background, main, foreground) and
 * instantiates UIView prefabs into them. The static Instance first looks for a manager already in
 * the scene and otherwise instantiates the "UIManager" prefab from Resources. Either way it calls
 * Init, and Start calls Init again, so the _isInited flag makes window setup run once. Every
 * static Load overload ends in Load(string, Transform), which resolves the prefab name and
 * instantiates it under the given parent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using WXHUIKit.Runtime;

namespace JALSALOR.UIKit
{
    public class UIManager : UIBehaviour
    {
        private const string PrefabName = "UIManager";

        private static UIManager _instance;
        private static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<UIManager>();
                    if (_instance == null)
                    {
                        // The clone is renamed to the prefab name so the scene shows "UIManager"
                        // instead of the default clone name.
                        _instance = Instantiate(Resources.Load<UIManager>(PrefabName));
                        _instance.name = PrefabName;
                    }
                    _instance.Init();
                }
                return _instance;
            }
        }

        public Vector2 referenceResolution = new Vector2(1920, 1080);
        private bool _isInited = false;

        [SerializeField]
        private UIWindow bgWindow;
        [SerializeField]
        private UIWindow mainWindow;
        [SerializeField]
        private UIWindow fgWindow;
        protected override void Start()
        {
            base.Start();

            Init();
        }

        private void Init()
        {
            // Guards against the double call from Instance and Start; each window is initialised
            // once with the shared reference resolution.
            if (!_isInited)
            {
                _isInited = true;
                bgWindow.Init(UIWindow.Level.Background, referenceResolution);
                mainWindow.Init(UIWindow.Level.Main, referenceResolution);
                fgWindow.Init(UIWindow.Level.Foreground, referenceResolution);
            }
        }

        public UIWindow GetWindow(UIWindow.Level level)
        {
            switch (level)
            {
                case UIWindow.Level.Background:
                    return bgWindow;
                case UIWindow.Level.Foreground:
                    return fgWindow;
                // Any level other than Background or Foreground, including Main, maps to the main
                // window.
                default:
                    return mainWindow;
            }
        }

        protected override void OnDestroy()
        {
            // Clearing the static reference makes the next Instance access find or create a
            // manager again instead of keeping a destroyed one.
            _instance = null;
            base.OnDestroy();
        }

        public static T Load<T>(UIWindow.Level level = UIWindow.Level.Main) where T : UIView
        {
            var window = Instance.GetWindow(level);
            return Load<T>(null, window.trans);
        }
        public static T Load<T>(Transform parent) where T : UIView
        {
            return Load<T>(null, parent);
        }

        /// <summary>
        /// 加载并传入相对路径
        /// </summary>
        public static T Load<T>(string relativePath, UIWindow.Level level = UIWindow.Level.Main) where T : UIView
        {
            var window = Instance.GetWindow(level);
            return Load<T>(relativePath, window.trans);
        }

        public static T LoadAbove<T>(string relativePath, Transform belowTrans) where T : UIView
        {
            // The new view is parented to the reference view's parent, so the sibling reordering
            // in SendAbove compares children of the same transform.
            var ui = Load<T>(relativePath, belowTrans.parent);
            ui.SendAbove(belowTrans);
            return ui;
        }

        /// <summary>
        /// 加载并下沉到传入的UI的下方
        /// </summary>
        public static T LoadBelow<T>(string relativePath, Transform aboveTrans) where T : UIView
        {
            var ui = Load<T>(relativePath, aboveTrans.parent);
            ui.SendBelow(aboveTrans);
            return ui;
        }
        /// <summary>
        /// 加载并显示
        /// </summary>
        public static T Load<T>(string relativePath, Transform parent)
            where T : UIView
        {
            string name = relativePath;
            // A null or empty path falls back to the type name, so Load<LoginView>() looks up a
            // prefab named "LoginView".
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }
            var prefab = UIKitUtil.GetUIPrefab<T>(name);
            if (prefab == null)
            {
                // A missing prefab gives null rather than an exception, so callers must check the
                // result.
                return null;
            }
            var ui = GameObject.Instantiate(prefab, parent);
            // Renaming to the lookup name removes the clone suffix, which keeps the object's name
            // equal to its prefab name.
            ui.name = name;

            return ui;
        }

    }
}
