// The stand-in's UI Toolkit input driver: clicks and typing on a panel's elements as a user's pointer and keyboard would, and what a user sees of them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

namespace Stubs
{
    public static class Toolkit
    {
        /// <summary>Clicks the button when it is shown (neither it nor a parent has display None); true when it ran.</summary>
        public static bool Click(Button button)
        {
            if (button == null || !button.Displayed) return false;
            button.Click();
            return true;
        }

        /// <summary>Focuses the shown field, selects its text and types over it one character at a time (each change sends a ChangeEvent); an empty text deletes the selection.</summary>
        public static bool Type(TextField field, string text)
        {
            if (field == null || !field.Displayed) return false;
            field.Focus();
            if (string.IsNullOrEmpty(text)) field.value = "";
            for (int i = 0; i < (text ?? "").Length; i++) field.value = text.Substring(0, i + 1);
            return true;
        }

        public static bool IsShown(VisualElement element) => element != null && element.Displayed;

        public static bool HasClass(VisualElement element, string className) => element != null && element.HasClass(className);

        public static IReadOnlyList<VisualElement> Children(VisualElement element) => element.children.ToArray();

        /// <summary>The element with keyboard focus.</summary>
        public static VisualElement Focused => VisualElement.Focused;
    }
}
