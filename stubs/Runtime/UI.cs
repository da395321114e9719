// The stand-in's UI input driver: clicks, typing, drags, scrolls and selections sent through the event system as a user's pointer and keyboard would.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Stubs
{
    public static class UI
    {
        static UI()
        {
            Engine.ResetHooks += () => PointerOverGameObject = false;
        }

        /// <summary>What EventSystem.IsPointerOverGameObject answers (false until set; cleared by Player.Reset).</summary>
        public static bool PointerOverGameObject { get; set; }

        /// <summary>The screen point of the object's rect centre (world units are pixels on an overlay canvas; other canvases go through their camera).</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            var world = go.transform is RectTransform rt ? rt.TransformPoint(rt.rect.center) : go.transform.position;
            return RectTransformUtility.WorldToScreenPoint(CameraFor(go), world);
        }

        private static Camera CameraFor(GameObject go)
        {
            var canvas = go.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                var main = Camera.main;
                return go.transform is RectTransform ? null : main;
            }
            var root = canvas.rootCanvas;
            if (root.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return root.worldCamera != null ? root.worldCamera : Camera.main;
        }

        private static PointerEventData NewPointer(GameObject go)
        {
            var pos = ScreenPoint(go);
            var hit = new RaycastResult
            {
                gameObject = go,
                module = go.GetComponentInParent<BaseRaycaster>(),
                screenPosition = pos,
                worldPosition = go.transform.position,
            };
            return new PointerEventData(EventSystem.current)
            {
                position = pos,
                pressPosition = pos,
                button = PointerEventData.InputButton.Left,
                pointerId = -1,
                pointerCurrentRaycast = hit,
                pointerPressRaycast = hit,
                clickTime = Time.unscaledTime,
                clickCount = 1,
            };
        }

        private static void Enter(GameObject go, PointerEventData data)
        {
            data.pointerEnter = go;
            for (var t = go.transform; t != null; t = t.parent)
            {
                data.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }

        private static void Exit(PointerEventData data)
        {
            foreach (var h in data.hovered.ToArray())
                if (h != null) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
            data.hovered.Clear();
            data.pointerEnter = null;
        }

        /// <summary>Pointer down: clears a selection the press moves away from, then finds the press handler up the parents.</summary>
        private static void Press(GameObject go, PointerEventData data)
        {
            var es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, data);
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed != null ? pressed : click;
            data.rawPointerPress = go;
            data.pointerClick = click;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        private static void Cleanup(PointerEventData data)
        {
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;
        }

        /// <summary>A left click (tap) on the object's centre: enter, down, up, click, exit; the click goes to the first object up the parents that handles it. True when a click handler ran.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = NewPointer(go);
            Enter(go, data);
            Press(go, data);
            var click = data.pointerClick;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            bool clicked = click != null && data.eligibleForClick && ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
            Cleanup(data);
            Exit(data);
            return clicked;
        }

        public static bool Click(Component component) => component != null && Click(component.gameObject);

        /// <summary>Focuses the field, types the text one character at a time (each change raising onValueChanged; the first replaces the old text), then ends the edit: onSubmit then onEndEdit when submit, else onEndEdit alone.</summary>
        public static bool Type(InputField field, string text, bool submit = true)
        {
            if (field == null || !field.gameObject.activeInHierarchy || !field.IsActive() || !field.IsInteractable()) return false;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != field.gameObject) es.SetSelectedGameObject(field.gameObject);
            if (!field.isFocused) field.ActivateInputField();
            if (!field.isFocused) return false;
            if (string.IsNullOrEmpty(text)) field.ClearByTyping();
            else
                foreach (var c in text) field.TypeChar(c);
            if (submit) field.Submit();
            else field.DeactivateInputField();
            return true;
        }

        /// <summary>Presses on the object's centre and drags by delta: down, begin drag (carrying the delta), drag, up, drop, end drag. True when a drag handler took it.</summary>
        public static bool Drag(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = NewPointer(go);
            var start = data.position;
            Enter(go, data);
            Press(go, data);
            var target = data.pointerDrag;
            if (target != null)
            {
                data.eligibleForClick = false;
                data.dragging = true;
                data.delta = delta;
                ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
                data.position = start + delta;
                ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
            }
            else data.position = start + delta;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (target != null)
            {
                var es = EventSystem.current;
                if (es != null)
                {
                    var hits = new List<RaycastResult>();
                    es.RaycastAll(data, hits);
                    if (hits.Count > 0) ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, data, ExecuteEvents.dropHandler);
                }
                data.delta = Vector2.zero;
                ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
                data.dragging = false;
                data.pointerDrag = null;
            }
            Cleanup(data);
            Exit(data);
            return target != null;
        }

        /// <summary>A scroll wheel turn over the object: the first scroll handler up the parents gets it.</summary>
        public static bool Scroll(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = NewPointer(go);
            data.scrollDelta = delta;
            return ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.scrollHandler) != null;
        }

        /// <summary>Makes the object the event system's selection (OnDeselect to the old one, OnSelect to it).</summary>
        public static bool Select(GameObject go)
        {
            var es = EventSystem.current;
            if (es == null) return false;
            es.SetSelectedGameObject(go);
            return es.currentSelectedGameObject == go;
        }

        /// <summary>Submit (Enter) on the current selection, or on the given object.</summary>
        public static bool Submit(GameObject go = null)
        {
            var es = EventSystem.current;
            go ??= es != null ? es.currentSelectedGameObject : null;
            if (go == null) return false;
            if (go.GetComponent<InputField>() is InputField f && f.isFocused)
            {
                f.Submit();
                return true;
            }
            return ExecuteEvents.Execute(go, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        /// <summary>As a user opening the dropdown and picking the option at index: value set (onValueChanged when it changes), list closed.</summary>
        public static bool ChooseOption(Dropdown dropdown, int index)
        {
            if (dropdown == null || index < 0 || index >= dropdown.options.Count) return false;
            if (!dropdown.IsExpanded) Click(dropdown.gameObject);
            if (!dropdown.IsExpanded) return false;
            dropdown.value = index;
            dropdown.Hide();
            return true;
        }

        /// <summary>The vertices and triangles the graphic (with its mesh effects) builds, as a canvas rebuild would.</summary>
        public static VertexHelper Mesh(Graphic graphic) => graphic.PopulateMesh();
    }
}
