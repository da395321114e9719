/*
 * Checks the drone settings screen against ConfigsManager, which stores each drone's physics
 * values, the chosen difficulty preset and the transmitter mode. The first test edits values
 * through the view and saves them as the custom slot, then picks a preset, resets one row and then
 * all, and switches stick mode and drone. Along the way it counts OnDroneConfigChangedEvent to see
 * which saves change the physics config. The second test registers a preset asset before opening
 * the view, so the shown and competition values come from those presets instead of the built-in
 * defaults.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.Foundation;
using LeafDronePhysics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Flight
{
    public class DroneSettingTests : FlightTest
    {
        [Fact]
        public void ParametersShowEditSaveAsCustomAndReset()
        {
            int changes = 0;
            // Counts saves that change the physics config; a save that only picks a preset leaves
            // the count unchanged.
            ConfigsManager.OnDroneConfigChangedEvent += () => changes++;
            var view = SettingViews.DroneSettings();
            // The range is set before Show, so typed values are clamped to 1..30.
            view.thrustInput.min = 1;
            view.thrustInput.max = 30;
            view.Show();
            Stubs.Player.Step();
            Assert.Equal(1, view.configDropdown.value); // FPV, the stored drone
            Assert.True(view.operativeDifficultyDropdown.gameObject.activeSelf);
            Assert.Equal(1, view.operativeDifficultyDropdown.value); // preset 1 by default
            // All four numeric fields show three decimals.
            Assert.Equal(("15.000", "0.400", "30.000", "45.000"), (view.thrustInput.inputField.text, view.massInput.inputField.text,
                view.cmaOffsetInput.inputField.text, view.selfLevelingMaxAngleInput.inputField.text));
            // Compared with the mode 1 labels below, the left vertical and right vertical labels
            // swap places.
            Assert.Equal(("偏航", "油门", "翻滚", "俯仰"), (view.leftH.text, view.leftV.text, view.rightH.text, view.rightV.text));

            Stubs.UI.Type(view.thrustInput.inputField, "99");
            Assert.Equal("30.000", view.thrustInput.inputField.text); // clamped to the item's range
            // Saving 18 where preset 1 has 15 switches the difficulty to 0, the custom slot,
            // stored under the drone's key.
            Stubs.UI.Type(view.thrustInput.inputField, "18");
            Stubs.UI.Click(view.saveBtn);
            Assert.Equal(0, view.operativeDifficultyDropdown.value); // differs from the preset: custom
            Assert.Equal(0, ConfigsManager.GetDroneSetDifficulty("FPV"));
            Assert.Equal(18f, ConfigsManager.LoadDroneConfig().physicsConfig.thrust);
            Assert.Equal(1, changes);
            Assert.Equal("保存成功", view.saveBtn.GetComponentInChildren<Text>().text);

            Stubs.UI.ChooseOption(view.operativeDifficultyDropdown, 2); // a preset shows its own values
            Assert.Equal("15.000", view.thrustInput.inputField.text);
            Stubs.UI.Click(view.saveBtn); // unchanged: only the choice is saved
            Assert.Equal(2, ConfigsManager.GetDroneSetDifficulty("FPV"));
            // The count stays at 1 and thrust is back to 15, so the preset's values are what
            // loads.
            Assert.Equal(1, changes);
            Assert.Equal(15f, ConfigsManager.LoadDroneConfig().physicsConfig.thrust);

            Stubs.UI.Type(view.massInput.inputField, "0.9");
            Stubs.UI.Click(view.massInput.resetBtn); // one row back to the loaded value
            Assert.Equal("0.400", view.massInput.inputField.text);
            Stubs.UI.Type(view.massInput.inputField, "0.9");
            Stubs.UI.Click(view.resetBtn); // every row back to the defaults
            Assert.Equal("0.400", view.massInput.inputField.text);

            Stubs.UI.ChooseOption(view.operatorInput.dropdown, 0); // mode 1 relabels the sticks
            Assert.Equal(("偏航", "俯仰", "翻滚", "油门"), (view.leftH.text, view.leftV.text, view.rightH.text, view.rightV.text));
            Stubs.UI.Click(view.saveBtn);
            // Saving stores mode index 0 in the cache and as Mode1 in the selected drone's rates
            // config.
            Assert.Equal(0, CacheManager.GetTransmitterMode());
            Assert.Equal(YeTransmitterMode.Mode1, ConfigsManager.LoadSelectDroneConfig().ratesConfig.mode);

            Stubs.UI.ChooseOption(view.configDropdown, 0); // another drone keeps its own values
            Assert.Equal("FPV5", ConfigsManager.CurrentSetDroneConfigKey);
            // The difficulty dropdown is hidden for this drone.
            Assert.False(view.operativeDifficultyDropdown.gameObject.activeSelf);
            Stubs.UI.Click(view.backBtn);
            Stubs.Player.Run(0.5f);
            Assert.False(view.IsShow);
            FlightScene.RunRealtime(2.3f); // the saved label shows for 2 s
            Assert.Equal("保存", view.saveBtn.GetComponentInChildren<Text>().text);
            NoExceptions();
        }

        [Fact]
        public void DefaultsComeFromTheShippedPresetsWhenThereAreAny()
        {
            // Two presets, named by drone key plus slot number and each with its own thrust, are
            // registered under the asset name before the view loads.
            var presets = ScriptableObject.CreateInstance<DroneConfigDatas>();
            var preset = ConfigsManager.DefaultDroneConfig("FPV_1");
            preset.ProfileName = "FPV_1";
            preset.physicsConfig.thrust = 22;
            presets.droneConfigList.Add(preset);
            var race = ConfigsManager.DefaultDroneConfig("FPV5_3");
            race.ProfileName = "FPV5_3";
            race.physicsConfig.thrust = 26;
            presets.droneConfigList.Add(race);
            Stubs.Assets.Register("DefaultDroneConfigDatas", presets);
            var view = SettingViews.DroneSettings();
            view.Show();
            Stubs.Player.Step();
            Assert.Equal("22.000", view.thrustInput.inputField.text);
            Stubs.UI.Click(view.resetBtn); // the custom slot has no preset: the code's own defaults
            Assert.Equal("15.000", view.thrustInput.inputField.text);

            MonoSingleton<GameManager>.Instance.gameMode = GameMode.Competition; // competition flies slot 3's preset
            // With FPV5 selected in competition, the loaded thrust is the 26 of FPV5_3.
            ConfigsManager.SelectDroneConfigKey = "FPV5";
            Assert.Equal(26f, ConfigsManager.LoadSelectDroneConfig().physicsConfig.thrust);
            NoExceptions();
        }
    }
}
