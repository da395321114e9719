/*
 * Covers the control-settings screen and the flight input built on its saved bindings. The first
 * test opens the view with two devices attached and recognises controls by moving them or tapping
 * keys. It then reverses a binding and sets its dead zone, saves per device, resets, switches and
 * detaches devices, and closes the view both by button and by Escape while paused. The second test
 * saves an edited config before device input is created, then checks the pad values after
 * reversal, dead zone and range scaling. It also checks the relay event, the custom control values
 * and the binding triggers.
 */
using Drone;
using InControl;
using JALSALOR.Foundation;
using UnityEngine;
using Xunit;

namespace Tests.Flight
{
    public class ControlSettingTests : FlightTest
    {
        [Fact]
        public void ControlsAreRecognisedByMovingThemAndSavedPerDevice()
        {
            var pad = FlightScene.AttachPad(); // the active device
            // This second device has one analog and one button, which is why its rows are counted
            // after it is chosen in the dropdown.
            var other = Stubs.Devices.AttachController("Generic USB Joystick", "Analog 0", "Button 0");
            var view = SettingViews.ControlSettings();
            view.Show();
            Stubs.Player.Step();
            Assert.Equal(new[] { FlightScene.PadName, "Generic USB Joystick" }, view.deviceDropdown.options.ConvertAll(o => o.text));
            Assert.Equal(0, view.deviceDropdown.value); // the 360 pad is picked
            // The pad gets eight raw-input rows, and binding items 8 and 11 start with keyboard
            // defaults in their labels.
            Assert.Equal(8, view.rawInputContainer.childCount);
            Assert.Equal("Q", view.bindingItems[8].handleLabel.text); // keyboard defaults shown
            Assert.Equal("↑", view.bindingItems[11].handleLabel.text);

            var throttle = view.bindingItems[1];
            // Clicking recognise shows the toast while the row waits for a control to move.
            Stubs.UI.Click(throttle.recognizeBtn);
            Assert.True(view.recognizeToast.gameObject.activeSelf);
            Assert.Equal("正在识别中", view.recognizeToast.toastText.text);
            Stubs.Devices.MoveControl(pad, "Button 0", 1f); // a button moves too, but a stick wins
            Stubs.Devices.MoveControl(pad, "Analog 1", -1f);
            Stubs.Player.Step();
            // The moved stick becomes a handle binding whose index and name come from the control
            // that moved.
            Assert.Equal((InputType.Handle, 1, "Analog 1"), (throttle.InputBinding.inputType, throttle.InputBinding.index, throttle.InputBinding.name));
            Assert.Equal("识别成功", view.recognizeToast.toastText.text);
            // Moving the same stick to +1 widens the recorded bounds to -1..1, and 0.6 s later the
            // toast has closed.
            Stubs.Devices.MoveControl(pad, "Analog 1", 1f);
            Stubs.Player.Run(0.6f);
            Assert.False(view.recognizeToast.gameObject.activeSelf);
            Assert.Equal((-1f, 1f), (throttle.InputBinding.minValue, throttle.InputBinding.maxValue)); // bounds follow the travel
            // With the stick at +1 the label reads 100; after reversing, the same position reads
            // -100.
            Assert.Equal("100", throttle.valueLabel.text);

            Stubs.UI.Click(throttle.reverseBtn);
            Stubs.Player.Step();
            Assert.True(throttle.InputBinding.isReverse);
            Assert.Equal("-100", throttle.valueLabel.text);
            // The dead-zone field stores the typed 12 as the binding's integer ignore value.
            Assert.True(Stubs.UI.Type(((JoystickBindingItem)throttle).ignoreIF, "12"));
            Assert.Equal(12, ((JoystickBinding)throttle.InputBinding).ignore);

            var motor = view.bindingItems[6]; // the same control on another row clears the first
            Stubs.UI.Click(motor.recognizeBtn);
            Stubs.Devices.MoveControl(pad, "Analog 1", 0f);
            Stubs.Player.Step();
            // Once Analog 1 is bound to the motor row, the throttle row is left invalid with an
            // empty label, so the control is not bound to both rows.
            Assert.Equal(1, motor.InputBinding.index);
            Assert.False(throttle.InputBinding.IsValid);
            Assert.Equal("", throttle.handleLabel.text);

            var view2 = view.bindingItems[4]; // a key when no control moves
            Stubs.UI.Click(view2.recognizeBtn);
            // The assert follows the tap with no step in between, so a key completes recognition
            // at once.
            Stubs.Devices.Tap(KeyCode.V);
            Assert.Equal((InputType.Keyboard, KeyCode.V, "V"), (view2.InputBinding.inputType, view2.InputBinding.keyCode, view2.handleLabel.text));

            var reset = view.bindingItems[7]; // nothing moved for 5 s
            Stubs.UI.Click(reset.recognizeBtn);
            // 5.1 s passes the 5 s limit: recording stops, the toast reports failure, and the row
            // is left with no binding.
            Stubs.Player.Run(5.1f);
            Assert.False(reset.IsRecording);
            Assert.Equal("识别失败", view.recognizeToast.toastText.text);
            Assert.False(reset.InputBinding.IsValid);

            // Saving writes a config for the selected pad only; the joystick still has none stored
            // afterwards.
            Stubs.UI.Click(view.saveBtn);
            Assert.Equal("保存成功", view.saveBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Assert.True(ConfigsManager.TryLoadDeviceConfig(FlightScene.PadName, out var saved));
            // The stored config maps row 6 to the motor switch (index 1) and row 4 to the view
            // switch (key V).
            Assert.Equal((1, KeyCode.V), (saved.motorSwitch.index, saved.viewSwitch.keyCode));
            Assert.False(ConfigsManager.TryLoadDeviceConfig("Generic USB Joystick", out _));

            Stubs.UI.Click(view.resetBtn); // back to a fresh config, not saved until Save
            Assert.False(view.bindingItems[6].InputBinding.IsValid);
            Assert.Equal("", view.bindingItems[6].handleLabel.text);
            // The stored config still has a valid motor switch after the reset.
            Assert.True(ConfigsManager.TryLoadDeviceConfig(FlightScene.PadName, out saved) && saved.motorSwitch.IsValid);

            Stubs.UI.ChooseOption(view.deviceDropdown, 1);
            Stubs.Player.Step(); // rows rebuilt for the 2-control device
            Assert.Equal(2, view.rawInputContainer.childCount);

            // Detaching drops the device from the dropdown after a single step.
            Stubs.Devices.DetachController(other);
            Stubs.Player.Step();
            Assert.Equal(new[] { FlightScene.PadName }, view.deviceDropdown.options.ConvertAll(o => o.text));

            // Back hides the view over half a second and leaves the canvas alpha at 0.
            Stubs.UI.Click(view.backBtn);
            Stubs.Player.Run(0.5f);
            Assert.False(view.IsShow);
            Assert.Equal(0f, view.canvasGroup.alpha);
            FlightScene.RunRealtime(2.3f); // the saved label shows for 2 s
            Assert.Equal("保存", view.saveBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);

            view.Show(); // Escape closes it while the pause menu holds the game at zero time scale
            MonoSingleton<TimeScaleManager>.Instance.RequestPause();
            // The view is shut right after the tap, while the pause still holds time at zero.
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.False(view.IsShow);
            MonoSingleton<TimeScaleManager>.Instance.ReleasePause();
            NoExceptions();
        }

        [Fact]
        public void FlightInputReadsTheSavedBindingsAndRelaysThem()
        {
            var pad = FlightScene.AttachPad();
            // The bindings are edited and saved again before DeviceInput is created, and the
            // input's readings below follow the edited values.
            var config = FlightScene.SaveBindings();
            // Left x is reversed; left y gets a 20 % dead zone and a -0.5..0.5 range.
            config.leftInputX.isReverse = true;
            config.leftInputY.ignore = 20;
            config.leftInputY.minValue = -0.5f; // a stick that only travels half way reads full
            config.leftInputY.maxValue = 0.5f;
            ConfigsManager.SaveDeviceConfig(config);
            var input = FlightScene.DeviceInput();
            // The value of this custom control is read back from customControlValues[0] below.
            input.AddCustomControl("analog 5");
            var relayed = new System.Collections.Generic.List<float>();
            var relay = new GameObject("Relay").AddComponent<DeviceInputEventRelay>();
            relay.onLeftJoystickX.AddListener(relayed.Add);
            var triggers = new GameObject("Triggers");
            // The triggers object stays inactive while both components get their fields and
            // listeners, and is activated only after that.
            triggers.SetActive(false);
            var button = triggers.AddComponent<DeviceBindingTrigger>();
            button.bindingField = DeviceBindingTrigger.BindingField.resetPos;
            var key = triggers.AddComponent<DeviceBindingTrigger>();
            key.bindingField = DeviceBindingTrigger.BindingField.cameraUp;
            int buttonPresses = 0, keyPresses = 0;
            button.onTrigger.AddListener(() => buttonPresses++);
            key.onTrigger.AddListener(() => keyPresses++);
            triggers.SetActive(true);
            Stubs.Player.Step(2);

            // Pad axis 0 at 0.5 reads -0.5 through the reverse, and axis 5 at 0.7 shows up as both
            // the motor switch and the custom control.
            Stubs.Devices.MoveControl(pad, 0, 0.5f);
            Stubs.Devices.MoveControl(pad, 1, 0.05f);
            Stubs.Devices.MoveControl(pad, 5, 0.7f);
            Stubs.Devices.Press(KeyCode.R);
            Stubs.Player.Step();
            Assert.Equal(-0.5f, input.LeftJoystickX);
            Assert.Equal(0f, input.LeftJoystickY); // 0.05 of 0.5 is inside the 20 % dead zone
            Assert.Equal(0.7f, input.MotorSwitchInput);
            Assert.Equal(1f, input.ResetKeyPosInput);
            Assert.Equal(0.7f, input.customControlValues[0]);
            // 0.25 is half of the 0.5 travel, so the reading scales up to 0.5.
            Stubs.Devices.MoveControl(pad, 1, 0.25f);
            Stubs.Player.Step();
            Assert.Equal(0.5f, input.LeftJoystickY);
            // The relay's latest left-x value still matches the reversed -0.5.
            Assert.Equal(-0.5f, relayed[relayed.Count - 1]);

            // Control 6 is held for three steps, released and pressed again; the reset trigger
            // ends at two presses, and the UpArrow tap gives the camera-up trigger one.
            Stubs.Devices.MoveControl(pad, 6, 1f);
            Stubs.Player.Step(3);
            Stubs.Devices.MoveControl(pad, 6, 0f);
            Stubs.Player.Step();
            Stubs.Devices.MoveControl(pad, 6, 1f);
            Stubs.Player.Step();
            Stubs.Devices.Tap(KeyCode.UpArrow);
            Assert.Equal((2, 1), (buttonPresses, keyPresses));
            NoExceptions();
        }
    }
}
