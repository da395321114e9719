/*
 * Builds the controller and drone settings screens by hand as the scene lays them out. Each root
 * is made inactive, every serialized reference is filled with a new child, then the root is
 * activated, Init is called and the view is hidden with Show(false). Add is the shared builder
 * that every other helper uses for labelled buttons, dropdowns with options, binding rows,
 * on-screen sticks and parameter rows.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Flight
{
    /// <summary>The settings panels as the scene holds them.</summary>
    internal static class SettingViews
    {
        /// <summary>
        /// Creates a RectTransform child and adds T to it, so every part sits in the UI hierarchy
        /// under its parent.
        /// </summary>
        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing worldPositionStays false keeps the child's local defaults under the parent.
            go.transform.SetParent(parent.transform, false);
            // Selectable types and CustomButton get an Image before T is added; CustomButton also
            // gets a Button, added ahead of the component itself.
            if (typeof(Selectable).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(CustomButton)) go.AddComponent<Image>();
            if (typeof(T) == typeof(CustomButton)) go.AddComponent<Button>();
            return go.AddComponent<T>();
        }

        private static Button LabelledButton(GameObject parent, string name)
        {
            var button = Add<Button>(parent, name);
            Add<Text>(button.gameObject, "Label");
            return button;
        }

        /// <summary>
        /// Options are appended in the order given, so option index 0 is the first name passed.
        /// </summary>
        private static Dropdown Dropdown(GameObject parent, string name, params string[] options)
        {
            var d = Add<Dropdown>(parent, name);
            d.captionText = Add<Text>(d.gameObject, "Label");
            foreach (var o in options) d.options.Add(new Dropdown.OptionData(o));
            return d;
        }

        /// <summary>
        /// Every row gets value and handle labels plus recognize and reverse buttons;
        /// JoystickBindingItem rows also get left and right sliders and an ignore input field with
        /// its text.
        /// </summary>
        private static T BindingItem<T>(GameObject parent, string name) where T : InputBindingItem
        {
            var item = Add<T>(parent, name);
            item.valueLabel = Add<Text>(item.gameObject, "Value");
            item.handleLabel = Add<Text>(item.gameObject, "Handle");
            item.recognizeBtn = Add<CustomButton>(item.gameObject, "Recognize");
            item.reverseBtn = Add<CustomButton>(item.gameObject, "Reverse");
            if (item is JoystickBindingItem stick)
            {
                stick.leftSlider = Add<Slider>(item.gameObject, "Left");
                stick.rightSlider = Add<Slider>(item.gameObject, "Right");
                stick.ignoreIF = Add<InputField>(item.gameObject, "Ignore");
                stick.ignoreIF.textComponent = Add<Text>(stick.ignoreIF.gameObject, "Text");
            }
            return item;
        }

        /// <summary>
        /// The stick's area and handle images are children of the stick object.
        /// </summary>
        private static Joystick Joystick(GameObject parent, string name)
        {
            var j = Add<Joystick>(parent, name);
            j.joystick = Add<Image>(j.gameObject, "Area");
            j.joystickHandle = Add<Image>(j.gameObject, "Handle");
            return j;
        }

        /// <summary>The controller screen, initialised and hidden as the settings panel leaves its sub-views.</summary>
        public static ControlSettingView ControlSettings()
        {
            var root = new GameObject("ControlSetting", typeof(RectTransform));
            // Kept inactive while references are filled, so the view's components do not start on
            // a half-built object.
            root.SetActive(false);
            var view = root.AddComponent<ControlSettingView>();
            view.canvasGroup = root.AddComponent<CanvasGroup>();
            view.topTrans = Add<RectTransform>(root, "Top");
            view.bottomTrans = Add<RectTransform>(root, "Bottom");
            view.deviceDropdown = Dropdown(root, "Devices");
            var toast = Add<RecognizeToast>(root, "Toast");
            toast.toastText = Add<Text>(toast.gameObject, "Text");
            toast.gameObject.SetActive(false);
            view.recognizeToast = toast;
            view.bindingItems = new List<InputBindingItem>();
            // There are fifteen rows in all: four stick rows at indices 0-3, then eleven plain
            // binding rows at 4-14.
            for (int i = 0; i < 4; i++) view.bindingItems.Add(BindingItem<JoystickBindingItem>(root, "Stick" + i));
            for (int i = 4; i < 15; i++) view.bindingItems.Add(BindingItem<InputBindingItem>(root, "Binding" + i));
            view.leftJoystick = Joystick(root, "LeftJoystick");
            view.rightJoystick = Joystick(root, "RightJoystick");
            // The raw-input row is registered as a prefab through the asset stub instead of being
            // placed under the root, with its handle and value texts as children.
            var raw = Stubs.Assets.Prefab(new GameObject("RawInputItem", typeof(RectTransform)));
            var rawItem = raw.AddComponent<RawInputItem>();
            rawItem.handle = Add<Text>(raw, "Handle");
            rawItem.value = Add<Text>(raw, "Value");
            view.rawInputItemPrefab = rawItem;
            view.rawInputContainer = Add<RectTransform>(root, "RawInputs");
            view.backBtn = LabelledButton(root, "Back");
            view.resetBtn = LabelledButton(root, "Reset");
            view.saveBtn = LabelledButton(root, "Save");
            root.SetActive(true);
            view.Init();
            view.Show(false);
            return view;
        }

        private static ParamsInputItem Param(GameObject parent, string name, bool withDropdown = false)
        {
            var item = Add<ParamsInputItem>(parent, name);
            item.label = Add<Text>(item.gameObject, "Label");
            item.inputField = Add<InputField>(item.gameObject, "Input");
            item.inputField.textComponent = Add<Text>(item.inputField.gameObject, "Text");
            item.resetBtn = Add<Button>(item.gameObject, "Reset");
            // Only the operator row passes withDropdown, and its options run Mode1 to Mode4 in
            // order.
            if (withDropdown) item.dropdown = Dropdown(item.gameObject, "Modes", "Mode1", "Mode2", "Mode3", "Mode4");
            return item;
        }

        /// <summary>The drone parameter screen: drones FPV5 and FPV, difficulties custom and three presets.</summary>
        public static DroneSettingView DroneSettings()
        {
            var root = new GameObject("DroneSetting", typeof(RectTransform));
            root.SetActive(false);
            var view = root.AddComponent<DroneSettingView>();
            view.canvasGroup = root.AddComponent<CanvasGroup>();
            view.topTrans = Add<RectTransform>(root, "Top");
            view.bottomTrans = Add<RectTransform>(root, "Bottom");
            // The drone dropdown lists FPV5 first and FPV second; the difficulty dropdown puts
            // Custom at index 0, ahead of the three presets.
            view.configDropdown = Dropdown(root, "Drone", "FPV5", "FPV");
            view.operativeDifficultyDropdown = Dropdown(root, "Difficulty", "Custom", "Easy", "Normal", "Hard");
            // Fourteen parameter rows follow, each built by Param with a label, an input field, a
            // reset button and, for the operator row only, a dropdown.
            view.thrustInput = Param(root, "Thrust");
            view.massInput = Param(root, "Mass");
            view.dragInput = Param(root, "Drag");
            view.angularDragInput = Param(root, "AngularDrag");
            view.maxSpeedInput = Param(root, "MaxSpeed");
            view.proportionalGainInput = Param(root, "P Gain");
            view.exponentialGainInput = Param(root, "E Gain");
            view.pInput = Param(root, "P");
            view.iInput = Param(root, "I");
            view.dInput = Param(root, "D");
            view.operatorInput = Param(root, "Operator", withDropdown: true);
            view.selfLevelingMaxAngleInput = Param(root, "MaxAngle");
            view.cmaOffsetInput = Param(root, "CamOffset");
            view.cmaFovInput = Param(root, "CamFov");
            // Four plain texts for the left and right stick axes.
            view.leftH = Add<Text>(root, "LeftH");
            view.leftV = Add<Text>(root, "LeftV");
            view.rightH = Add<Text>(root, "RightH");
            view.rightV = Add<Text>(root, "RightV");
            view.backBtn = LabelledButton(root, "Back");
            view.resetBtn = LabelledButton(root, "Reset");
            view.saveBtn = LabelledButton(root, "Save");
            root.SetActive(true);
            view.Init();
            view.Show(false);
            return view;
        }
    }
}
