/*
 * A window backed by a Canvas, whose component lookups are cached on first use. Init sets up a
 * screen-space overlay canvas: draw order comes from the Level, scaling follows a reference
 * resolution, and raycasting is configured. Show switches visibility and input through the
 * CanvasGroup without deactivating the GameObject, then calls the callback at once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALSALOR.UIKit
{
    public class UIWindow : UIView
    {
        /// <summary>
        /// Looked up on first access; if the component is missing, the getter returns null and
        /// looks again on the next call.
        /// </summary>
        private Canvas _canvas;
        public Canvas canvas
        {
            get
            {
                if(_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                }

                return _canvas;
            }
        }

        private CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup
        {
            get
            {
                if(_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }

        private CanvasScaler _canvasScaler;
        public CanvasScaler canvasScaler
        {
            get
            {
                if(_canvasScaler == null)
                {
                    _canvasScaler = GetComponent<CanvasScaler>();
                }

                return _canvasScaler;
            }
        }

        private GraphicRaycaster _graphicRaycaster;
        public GraphicRaycaster graphicRaycaster
        {
            get
            {
                if(_graphicRaycaster == null)
                {
                    _graphicRaycaster = GetComponent<GraphicRaycaster>();
                }

                return _graphicRaycaster;
            }
        }

        public UINavigationController NavigationController;

        /// <summary>
        /// The value becomes the canvas sortingOrder, so Foreground windows draw over Main, and
        /// Main over Background.
        /// </summary>
        public enum Level
        {
            Background = -1000,
            Main = 0,
            Foreground = 1000,
        }

        public void Init(Level level, Vector2 referenceResolution)
        {
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = (int)level;

            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = referenceResolution;
            // A value of 1 makes the scale follow only the screen height relative to the
            // reference.
            canvasScaler.matchWidthOrHeight = 1;

            graphicRaycaster.ignoreReversedGraphics = true;
            // With None, no 2D or 3D objects stop raycasts from reaching this canvas.
            graphicRaycaster.blockingObjects = GraphicRaycaster.BlockingObjects.None;
        }

        /// <summary>
        /// Alpha, interactable and blocksRaycasts change together, so a hidden window is neither
        /// visible nor able to catch input. The callback runs right away because nothing here
        /// animates.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            IsShow = isShow;
            canvasGroup.alpha = isShow ? 1 : 0;
            canvasGroup.interactable = isShow;
            canvasGroup.blocksRaycasts = isShow;

            if(finished != null)
            {
                finished();
            }
        }
    }
}
