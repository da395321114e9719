// Stand-in for Unity's UI Toolkit elements (VisualElement, Label, Button, TextField), their inline style, class list, queries and events.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public enum Position { Relative, Absolute }

    public enum TrickleDown { NoTrickleDown, TrickleDown }

    /// <summary>A style value: the keyword Null means unset.</summary>
    public struct StyleEnum<T> where T : struct, IConvertible
    {
        internal T value;
        internal bool set;

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { value = v, set = true };
    }

    /// <summary>A length in pixels.</summary>
    public struct StyleLength
    {
        internal float pixels;
        internal bool set;

        public static implicit operator StyleLength(float v) => new StyleLength { pixels = v, set = true };
    }

    /// <summary>The element's inline style, which wins over style sheets.</summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleLength bottom { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleLength left { get; set; }
        public StyleLength right { get; set; }
        public StyleLength top { get; set; }
        public StyleLength bottom { get; set; }
    }

    public abstract class EventBase { }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class ChangeEvent<T> : EventBase
    {
        public T newValue { get; internal set; }
    }

    public class GeometryChangedEvent : EventBase
    {
        public Rect newRect { get; internal set; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    /// <summary>
    /// An element of a panel's tree. Events go to the callbacks the target element registered for their type
    /// (no trickle-down or bubble-up through the parents).
    /// </summary>
    public class VisualElement
    {
        private readonly List<string> classes = new List<string>();
        private readonly List<(Type type, Delegate callback)> callbacks = new List<(Type, Delegate)>();
        internal readonly List<VisualElement> children = new List<VisualElement>();
        internal VisualElement parent;
        internal Rect layout;

        public string name { get; set; } = "";
        public IStyle style { get; } = new InlineStyle();

        internal IEnumerable<string> ClassList => classes;

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else classes.Remove(className);
        }

        internal bool HasClass(string className) => classes.Contains(className);

        public void Add(VisualElement child)
        {
            // A null child is ignored here, whereas Unity's Add throws an exception.
            if (child == null) return;
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            foreach (var c in children) c.parent = null;
            children.Clear();
        }

        /// <summary>Gives the element keyboard focus (the panel's focused element).</summary>
        public void Focus() => Focused = this;

        /// <summary>
        /// Focus here makes any element the focused one, whereas Unity's Focus does nothing for an
        /// element that is not focusable.
        /// </summary>
        internal static VisualElement Focused;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase
        {
            if (callback != null) callbacks.Add((typeof(TEventType), callback));
        }

        internal void Dispatch<TEventType>(TEventType evt) where TEventType : EventBase
        {
            foreach (var (type, callback) in callbacks.ToArray())
                if (type == typeof(TEventType))
                {
                    try { ((EventCallback<TEventType>)callback)(evt); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        /// <summary>Shown when neither it nor a parent has display None.</summary>
        internal bool Displayed
        {
            get
            {
                for (var e = this; e != null; e = e.parent)
                {
                    var d = e.style.display;
                    if (d.set && d.value.Equals(DisplayStyle.None)) return false;
                }
                return true;
            }
        }

        internal IEnumerable<VisualElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToArray())
                foreach (var d in c.SelfAndDescendants())
                    yield return d;
        }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label(string text) { this.text = text ?? ""; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button(Action clickEvent) { clicked += clickEvent; }

        internal void Click()
        {
            try { clicked?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>A one-line text field: setting value to a new text sends a ChangeEvent; SetValueWithoutNotify does not.</summary>
    public class TextField : VisualElement, INotifyValueChanged<string>
    {
        private string current = "";

        public string value
        {
            get => current;
            set
            {
                var next = value ?? "";
                if (next == current) return;
                current = next;
                Dispatch(new ChangeEvent<string> { newValue = next });
            }
        }

        public void SetValueWithoutNotify(string newValue) => current = newValue ?? "";
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }

    /// <summary>Q finds the first element, the start one included, depth first, with the name (when given) and every class.</summary>
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => Q<VisualElement>(e, name, classes);

        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            // A null start element gives null here, whereas Unity's Q throws an
            // ArgumentNullException.
            if (e == null) return null;
            foreach (var d in e.SelfAndDescendants())
            {
                if (!(d is T match) || (name != null && d.name != name)) continue;
                bool all = true;
                foreach (var c in classes ?? new string[0]) all &= d.HasClass(c);
                if (all) return match;
            }
            return null;
        }
    }
}
