// The stand-in's UI input driver: clicks, typing, drags, scrolls and selections sent through the event system as a user's pointer and keyboard would.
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

        /// <summary>The screen point of the object's rect centre: on a canvas world units are pixels; a scene object goes through the main camera.</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            var world = go.transform is RectTransform rt ? rt.TransformPoint(rt.rect.center) : go.transform.position;
            var camera = go.transform is RectTransform ? null : Camera.main;
            return RectTransformUtility.WorldToScreenPoint(camera, world);
        }

        private static PointerEventData Pointer(GameObject go) => new PointerEventData(EventSystem.current) { position = ScreenPoint(go) };

        /// <summary>Pointer down on the object: a selection the press moves away from is dropped (ending an edit), then the first pointer-down handler up the parents gets it. Returns the object the pointer-up goes to.</summary>
        private static GameObject Press(GameObject go, PointerEventData data)
        {
            var es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            return pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
        }

        /// <summary>A left click (tap) on the object's centre: down, up, then click on the first object up the parents that handles it. True when a click handler ran.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = Pointer(go);
            var released = Press(go, data);
            ExecuteEvents.Execute(released, data, ExecuteEvents.pointerUpHandler);
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            return click != null && ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
        }

        public static bool Click(Component component) => component != null && Click(component.gameObject);

        /// <summary>Focuses the field, types the text one character at a time (each change raising onValueChanged; the first replaces the old text), then ends the edit with onEndEdit (submit: as Enter does; else as leaving the field does).</summary>
        public static bool Type(InputField field, string text, bool submit = true)
        {
            if (field == null || !field.Usable) return false;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != field.gameObject) es.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            if (!field.isFocused) return false;
            if (string.IsNullOrEmpty(text)) field.ClearByTyping();
            else
                foreach (var c in text) field.TypeChar(c);
            field.DeactivateInputField();
            return true;
        }

        /// <summary>Presses on the object's centre and drags by delta: down, begin drag (carrying the delta), drag, up, end drag. True when a drag handler took it.</summary>
        public static bool Drag(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = Pointer(go);
            var released = Press(go, data);
            var target = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (target != null)
            {
                data.delta = delta;
                ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
                data.position += delta;
                ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(released, data, ExecuteEvents.pointerUpHandler);
            if (target != null)
            {
                data.delta = Vector2.zero;
                ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
            }
            return target != null;
        }

        /// <summary>A scroll wheel turn over the object: the first scroll handler up the parents gets it.</summary>
        public static bool Scroll(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = Pointer(go);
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

        /// <summary>Submit (Enter) on the current selection, or on the given object: a focused field ends its edit, else the submit handlers on the object run.</summary>
        public static bool Submit(GameObject go = null)
        {
            var es = EventSystem.current;
            if (go == null && es != null) go = es.currentSelectedGameObject;
            if (go == null) return false;
            if (go.GetComponent<InputField>() is InputField f && f.isFocused)
            {
                f.DeactivateInputField();
                return true;
            }
            return ExecuteEvents.Execute(go, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        /// <summary>As a user opening the dropdown and picking the option at index: the value is set (onValueChanged when it changes).</summary>
        public static bool ChooseOption(Dropdown dropdown, int index)
        {
            if (dropdown == null || !dropdown.Usable || index < 0 || index >= dropdown.options.Count) return false;
            dropdown.value = index;
            return true;
        }

        /// <summary>The vertices and triangles the graphic (with its Shadow/Outline effects) builds, as a canvas rebuild would.</summary>
        public static VertexHelper Mesh(Graphic graphic) => graphic.PopulateMesh();
    }
}
