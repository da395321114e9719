/*
 * Exercises the weather and time demo panel against a minimal Enviro setup. Demo builds the
 * optional sky manager with four weather types, then the panel's dropdown, slider, toggle and
 * label, wires them in while the root is inactive, and activates it. The first test drives the
 * controls and public methods and checks the manager and the label. The second checks that without
 * a manager every call passes quietly and the label shows the unavailable text.
 */
using DroneUI.Demo;
using Enviro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ThermalHud
{
    public class WeatherTimeDemoTests : GameTest
    {
        private Dropdown weather;
        private Slider time;
        private Toggle simulate;
        private Text status;

        /// <summary>The demo panel, with Enviro's manager (four weathers) when <paramref name="withEnviro"/>.</summary>
        private EnviroWeatherTimeDemo Demo(bool withEnviro)
        {
            if (withEnviro)
            {
                var sky = new GameObject("Enviro 3");
                // Kept inactive so the manager's Awake and OnEnable run only after its weather and
                // time modules and the four types are assigned.
                sky.SetActive(false);
                var manager = sky.AddComponent<EnviroManager>();
                manager.Weather = ScriptableObject.CreateInstance<EnviroWeatherModule>();
                foreach (var name in new[] { "Clear Sky", "Cloudy", "Rain", "Snow" })
                {
                    var type = ScriptableObject.CreateInstance<EnviroWeatherType>();
                    type.name = name;
                    manager.Weather.Settings.weatherTypes.Add(type);
                }
                manager.Time = ScriptableObject.CreateInstance<EnviroTimeModule>();
                sky.SetActive(true);
            }

            var root = Ui("WeatherTimeDemo");
            // The root waits inactive while the references and initial time are set, so the demo
            // first wakes with all of them in place; the Step below gives it one frame before the
            // test reads it.
            root.SetActive(false);
            weather = Tests.Menu.Menu.Drop("Weather", root.transform);
            time = Ui("Time", root.transform).AddComponent<Slider>();
            simulate = Ui("Simulate", root.transform).AddComponent<Toggle>();
            simulate.targetGraphic = simulate.gameObject.AddComponent<Image>();
            status = Ui("Status", root.transform).AddComponent<Text>();
            var demo = root.AddComponent<EnviroWeatherTimeDemo>();
            Set(demo, "weatherDropdown", weather);
            Set(demo, "timeSlider", time);
            Set(demo, "timeSimulationToggle", simulate);
            Set(demo, "statusLabel", status);
            // 6.25 h is 06:15, the value the first test expects on the slider and in the label.
            Set(demo, "initialTimeOfDay", 6.25f);
            root.SetActive(true);
            Stubs.Player.Step();
            return demo;
        }

        [Fact]
        public void WeatherAndTimeFollowTheControls()
        {
            var demo = Demo(true);
            Assert.Equal(4, weather.options.Count);
            Assert.Equal("Clear Sky  06:15", status.text);
            Assert.Equal(6.25f, time.value);

            Stubs.UI.ChooseOption(weather, 2);
            Assert.Equal("Rain", EnviroManager.instance.Weather.targetWeatherType.name);
            time.value = 18.5f;
            Assert.Equal(18.5f, EnviroManager.instance.Time.GetTimeOfDay());
            Assert.Equal("Rain  18:30", status.text);

            // Time runs while the toggle is on: a one-minute day passes 0.4 h a second.
            demo.SetCycleLengthMinutes(1f);
            Stubs.UI.Click(simulate);
            Stubs.Player.Run(2.5f);
            // 2.5 s at 0.4 h a second adds 1 h to 18.5, giving 19.5 to one decimal.
            Assert.Equal(19.5f, EnviroManager.instance.Time.GetTimeOfDay(), 1);
            // The slider and the label are refreshed four times a second.
            Assert.InRange(time.value, 19.39f, 19.5f);
            // With four refreshes a second the shown value lags by at most 0.25 s, or 0.1 h, so
            // the slider is checked down to about 19.4 and the label only for hour 19.
            Assert.StartsWith("Rain  19:", status.text);
            Stubs.UI.Click(simulate);
            // The second click stops simulation; the time read here must not move over the next
            // second.
            float stopped = EnviroManager.instance.Time.GetTimeOfDay();
            Stubs.Player.Run(1f);
            Assert.Equal(stopped, EnviroManager.instance.Time.GetTimeOfDay());

            // From Rain at index 2 this goes to Snow at 3, and the next call wraps to Clear Sky at
            // 0.
            demo.NextWeather();
            Assert.Equal(3, weather.value);
            demo.NextWeather();
            Assert.Equal("Clear Sky", demo.CurrentWeatherName);
            Assert.Equal(0, weather.value);
            demo.SetWeather("snow");
            Assert.Equal("Snow", demo.CurrentWeatherName);
            // An index past the last of four is refused with a warning and the weather stays Snow.
            demo.SetWeather(7);
            Assert.Equal("Snow", demo.CurrentWeatherName);
            Assert.Contains(Stubs.Log.Of(LogType.Warning), e => e.message.Contains("weather index 7 is outside 0-3"));
            // Hour 25 and minute 75 are clamped to the last minute of the day, 23:59.
            demo.SetTime(25, 75);
            Assert.Equal("Snow  23:59", status.text);
            NoExceptions();
        }

        [Fact]
        public void WithoutEnviroTheDemoShowsUnavailable()
        {
            var demo = Demo(false);
            Assert.Equal("Unavailable  --:--", status.text);
            demo.NextWeather();
            demo.SetTime(8, 0);
            Assert.Equal("Unavailable  --:--", status.text);
            NoExceptions();
        }
    }
}
