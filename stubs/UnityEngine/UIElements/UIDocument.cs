// Stand-in for Unity's UI Toolkit documents: UIDocument, PanelSettings, .uxml views (VisualTreeAsset) and .tss themes read through Resources, and the panel's layout pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ConstantPixelSize, ScaleWithScreenSize }

    public enum PanelScreenMatchMode { MatchWidthOrHeight }

    /// <summary>A theme (.tss): a style sheet that may import others, e.g. @import url("unity-theme://default");</summary>
    public class ThemeStyleSheet : ScriptableObject
    {
        internal string source = "";
    }

    /// <summary>How a panel maps screen pixels to its own units.</summary>
    public class PanelSettings : ScriptableObject
    {
        public ThemeStyleSheet themeStyleSheet { get; set; }
        public PanelScaleMode scaleMode { get; set; }
        public PanelScreenMatchMode screenMatchMode { get; set; }
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public float match { get; set; }

        /// <summary>Screen pixels per panel unit: 1 at a constant pixel size; scaled with the screen, the width and height ratios to the reference blended logarithmically by match.</summary>
        internal float Scale
        {
            get
            {
                if (scaleMode != PanelScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0 || referenceResolution.y <= 0) return 1f;
                float w = Mathf.Log((float)Screen.width / referenceResolution.x, 2f);
                float h = Mathf.Log((float)Screen.height / referenceResolution.y, 2f);
                return Mathf.Pow(2f, Mathf.Lerp(w, h, match));
            }
        }
    }

    /// <summary>A .uxml view: its elements (VisualElement, Label, Button, TextField) with their name, class, text and value attributes.</summary>
    public class VisualTreeAsset : Object
    {
        private XElement uxml;

        internal static VisualTreeAsset Read(string file) => new VisualTreeAsset { uxml = XDocument.Load(file).Root };

        /// <summary>Adds a fresh copy of the view's elements under target.</summary>
        internal void CloneInto(VisualElement target)
        {
            foreach (var x in uxml.Elements()) Build(x, target);
        }

        private static void Build(XElement x, VisualElement parent)
        {
            VisualElement e;
            switch (x.Name.LocalName)
            {
                case "Style": case "Template": return;
                case "Label": e = new Label(""); break;
                case "Button": e = new Button(null); break;
                case "TextField": e = new TextField(); break;
                default: e = new VisualElement(); break;
            }
            e.name = (string)x.Attribute("name") ?? "";
            foreach (var c in ((string)x.Attribute("class") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
            if (e is TextElement t) t.text = (string)x.Attribute("text") ?? "";
            if (e is TextField f) f.SetValueWithoutNotify((string)x.Attribute("value") ?? "");
            parent.Add(e);
            foreach (var child in x.Elements()) Build(child, e);
        }
    }

    /// <summary>
    /// Shows a view on a panel. Layout is not computed beyond what the code reads back: once a frame (after
    /// LateUpdate) every element takes its parent's whole rectangle, the root the panel's (the screen in panel
    /// units), and a hidden element (display None) an empty one; an element whose rectangle changed gets a
    /// GeometryChangedEvent.
    /// </summary>
    public sealed class UIDocument : MonoBehaviour
    {
        private static readonly List<UIDocument> Live = new List<UIDocument>();
        private VisualTreeAsset tree;
        private VisualElement root;

        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }

        /// <summary>Setting the view replaces the root's elements with a copy of it.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => tree;
            set
            {
                tree = value;
                rootVisualElement.Clear();
                tree?.CloneInto(rootVisualElement);
            }
        }

        public VisualElement rootVisualElement => root ??= new VisualElement { name = gameObject.name + "-container" };

        private void OnEnable()
        {
            if (!Live.Contains(this)) Live.Add(this);
        }

        private void OnDisable() => Live.Remove(this);

        internal static void LayoutAll()
        {
            foreach (var doc in Live.ToArray())
            {
                if (doc == null || !doc.isActiveAndEnabled) continue;
                float scale = doc.panelSettings != null ? Mathf.Max(0.0001f, doc.panelSettings.Scale) : 1f;
                Place(doc.rootVisualElement, new Rect(0, 0, Screen.width / scale, Screen.height / scale));
            }
        }

        private static void Place(VisualElement e, Rect area)
        {
            var d = e.style.display;
            var rect = d.set && d.value == DisplayStyle.None ? new Rect() : area;
            if (rect != e.layout)
            {
                e.layout = rect;
                e.Dispatch(new GeometryChangedEvent { newRect = rect });
            }
            foreach (var c in e.children.ToArray()) Place(c, new Rect(0, 0, rect.width, rect.height));
        }

        internal static void Register()
        {
            Resources.FileLoaders.Add((".uxml", typeof(VisualTreeAsset), (file, type) => VisualTreeAsset.Read(file)));
            Resources.FileLoaders.Add((".tss", typeof(ThemeStyleSheet), (file, type) =>
            {
                var sheet = ScriptableObject.CreateInstance<ThemeStyleSheet>();
                sheet.source = File.ReadAllText(file);
                return sheet;
            }));
            Stubs.Engine.LateUpdateHooks += LayoutAll;
            Stubs.Engine.ResetHooks += () => { Live.Clear(); VisualElement.Focused = null; };
        }
    }

    internal static class ToolkitModule
    {
        /// <summary>Registers the view and theme readers with Resources, and the layout pass with the loop, when the stand-ins load.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => UIDocument.Register();
    }
}
