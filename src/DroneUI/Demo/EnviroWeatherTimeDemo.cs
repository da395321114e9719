/*
 * Connects optional uGUI controls to Enviro's weather and time modules, which are looked up
 * through EnviroManager.instance on each call, so the setters do nothing while Enviro is absent.
 * Awake sets the slider range and attaches listeners, and Start fills the dropdown, then either
 * applies the inspector's initial weather, hour and simulation flag or copies Enviro's current
 * state into the controls. UI events go to the public setters, which push the value to Enviro and
 * mirror it back into the controls without notification so the controls do not call the setters
 * again. A repeating 0.25 s call keeps the slider and status text following Enviro's clock.
 */
using System;
using System.Collections.Generic;
using Enviro;
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.Demo
{
    /// <summary>
    /// Compact, inspector-driven bridge for demoing Enviro weather and time of day.
    /// </summary>
    [AddComponentMenu("Enviro 3/演示/天气与时间控制")]
    [DisallowMultipleComponent]
    public sealed class EnviroWeatherTimeDemo : MonoBehaviour
    {
        [Header("初始状态")]
        [Tooltip("进入运行模式时要切换到的天气序号，从 0 开始。")]
        [SerializeField]
        [Min(0)]
        [InspectorName("初始天气索引")]
        private int initialWeatherIndex;

        [Tooltip("进入运行模式时设置的小时数，例如 18.5 表示 18:30。")]
        [SerializeField]
        [Range(0f, 24f)]
        [InspectorName("初始时间")]
        private float initialTimeOfDay = 12f;

        [Tooltip("进入运行模式时自动应用上面的天气、时间和时间流逝设置。")]
        [SerializeField]
        [InspectorName("启动时应用初始状态")]
        private bool applyInitialStateOnStart = true;

        [Tooltip("启用后，Enviro 会按照昼夜周期自动推进时间。")]
        [SerializeField]
        [InspectorName("自动流逝时间")]
        private bool simulateTime;

        [Header("可选界面绑定")]
        [Tooltip("可选。绑定后会自动填充 Enviro 配置中的全部天气。")]
        [SerializeField]
        [InspectorName("天气下拉框")]
        private Dropdown weatherDropdown;

        [Tooltip("可选。取值范围会自动设置为 0 到 24 小时。")]
        [SerializeField]
        [InspectorName("时间滑动条")]
        private Slider timeSlider;

        [Tooltip("可选。用于开启或关闭时间自动流逝。")]
        [SerializeField]
        [InspectorName("时间流逝开关")]
        private Toggle timeSimulationToggle;

        [Tooltip("可选。用于显示当前天气名称和时间。")]
        [SerializeField]
        [InspectorName("状态文本")]
        private Text statusLabel;

        /// <summary>
        /// Reports the target weather, so it names the new weather straight after ChangeWeather; it
        /// is empty when Enviro or a target is missing.
        /// </summary>
        public string CurrentWeatherName
        {
            get
            {
                EnviroWeatherModule weather = GetWeatherModule();
                if (weather == null || weather.targetWeatherType == null)
                {
                    return string.Empty;
                }

                return weather.targetWeatherType.name;
            }
        }

        public float CurrentTimeOfDay
        {
            get
            {
                EnviroTimeModule time = GetTimeModule();
                if (time == null)
                {
                    return 0f;
                }

                return time.GetTimeOfDay();
            }
        }

        private void Awake()
        {
            ConfigureUi();
            RegisterUiEvents();
        }

        private void Start()
        {
            // The dropdown must be filled before ApplyInitialState or SyncUiFromEnviro sets its
            // value by index.
            RefreshWeatherOptions();

            if (applyInitialStateOnStart)
            {
                ApplyInitialState();
            }
            else
            {
                SyncUiFromEnviro();
            }

            RefreshStatus();
            // Only time and status are polled; the dropdown and toggle change only through the
            // setters or SyncUiFromEnviro.
            InvokeRepeating(nameof(RefreshRuntimeUi), 0.25f, 0.25f);
        }

        private void RefreshRuntimeUi()
        {
            SyncTimeUi();
            RefreshStatus();
        }

        private void OnDestroy()
        {
            // Cancels the polling and removes the listeners added in Awake, so the controls stop
            // calling into this component once it is gone.
            CancelInvoke(nameof(RefreshRuntimeUi));
            UnregisterUiEvents();
        }

        [ContextMenu("应用初始天气和时间")]
        public void ApplyInitialState()
        {
            SetWeather(initialWeatherIndex);
            SetTimeOfDay(initialTimeOfDay);
            SetTimeSimulation(simulateTime);
        }

        public void SetWeather(int weatherIndex)
        {
            EnviroWeatherModule weather = GetWeatherModule();
            if (weather == null)
            {
                return;
            }

            IList<EnviroWeatherType> weatherTypes = weather.Settings.weatherTypes;
            // Out-of-range indices are logged and ignored, leaving the weather unchanged.
            if (weatherIndex < 0 || weatherIndex >= weatherTypes.Count)
            {
                Debug.LogWarning(string.Format("{0}: weather index {1} is outside 0-{2}.", nameof(EnviroWeatherTimeDemo), weatherIndex, weatherTypes.Count - 1), this);
                return;
            }

            weather.ChangeWeather(weatherTypes[weatherIndex]);

            // Skipped when the dropdown already shows the index, as it does when the call came
            // from the dropdown itself.
            if (weatherDropdown != null && weatherDropdown.value != weatherIndex)
            {
                weatherDropdown.SetValueWithoutNotify(weatherIndex);
            }

            RefreshStatus();
        }

        public void SetWeather(string weatherName)
        {
            EnviroWeatherModule weather = GetWeatherModule();
            if (weather == null || string.IsNullOrWhiteSpace(weatherName))
            {
                return;
            }

            IList<EnviroWeatherType> weatherTypes = weather.Settings.weatherTypes;
            for (int i = 0; i < weatherTypes.Count; i++)
            {
                // Names are matched ignoring case, and the first matching type wins if two names
                // differ only in case.
                if (string.Equals(weatherTypes[i].name, weatherName, StringComparison.OrdinalIgnoreCase))
                {
                    SetWeather(i);
                    return;
                }
            }

            Debug.LogWarning(string.Format("{0}: weather '{1}' was not found.", nameof(EnviroWeatherTimeDemo), weatherName), this);
        }

        public void NextWeather()
        {
            EnviroWeatherModule weather = GetWeatherModule();
            if (weather == null || weather.Settings.weatherTypes.Count == 0)
            {
                return;
            }

            // IndexOf gives -1 when the target is not in the list, which wraps to index 0; e.g.
            // with 4 types the last one, index 3, also wraps to 0.
            int currentIndex = weather.Settings.weatherTypes.IndexOf(weather.targetWeatherType);
            SetWeather((currentIndex + 1) % weather.Settings.weatherTypes.Count);
        }

        public void SetTimeOfDay(float hours)
        {
            EnviroTimeModule time = GetTimeModule();
            if (time == null)
            {
                return;
            }

            // Keeps the hour strictly below 24, e.g. 24 becomes 23.999, and negative values become
            // 0.
            float clampedHours = Mathf.Clamp(hours, 0f, 24f - 0.001f);
            time.SetTimeOfDay(clampedHours);

            if (timeSlider != null)
            {
                timeSlider.SetValueWithoutNotify(clampedHours);
            }

            RefreshStatus();
        }

        public void SetTime(int hour, int minute)
        {
            int clampedHour = Mathf.Clamp(hour, 0, 23);
            int clampedMinute = Mathf.Clamp(minute, 0, 59);
            // Hour and minute are clamped separately, then combined, e.g. 18 and 30 give 18.5, and
            // a minute of 75 becomes 59.
            SetTimeOfDay(clampedHour + clampedMinute / 60f);
        }

        public void SetTimeSimulation(bool enabled)
        {
            EnviroTimeModule time = GetTimeModule();
            if (time == null)
            {
                return;
            }

            time.Settings.simulate = enabled;
            // Also stores the flag, so a later ApplyInitialState reapplies the latest setting
            // rather than the inspector value.
            simulateTime = enabled;

            if (timeSimulationToggle != null)
            {
                timeSimulationToggle.SetIsOnWithoutNotify(enabled);
            }

            RefreshStatus();
        }

        public void SetCycleLengthMinutes(float minutes)
        {
            EnviroTimeModule time = GetTimeModule();
            if (time == null)
            {
                return;
            }

            // Never sets less than 0.1 minutes, so zero or negative input still gives a positive
            // cycle length.
            time.Settings.cycleLengthInMinutes = Mathf.Max(0.1f, minutes);
        }

        public void RefreshWeatherOptions()
        {
            if (weatherDropdown == null)
            {
                return;
            }

            EnviroWeatherModule weather = GetWeatherModule();
            if (weather == null)
            {
                return;
            }

            List<string> options = new List<string>(weather.Settings.weatherTypes.Count);
            foreach (EnviroWeatherType weatherType in weather.Settings.weatherTypes)
            {
                options.Add(weatherType.name);
            }

            // Options are rebuilt in weatherTypes order, which is what lets the dropdown's index
            // be passed directly to SetWeather(int).
            weatherDropdown.ClearOptions();
            weatherDropdown.AddOptions(options);
        }

        private void ConfigureUi()
        {
            if (timeSlider == null)
            {
                return;
            }

            timeSlider.minValue = 0f;
            timeSlider.maxValue = 24f;
            // Fractional values let the slider carry minutes as parts of an hour, e.g. 18.5.
            timeSlider.wholeNumbers = false;
        }

        private void RegisterUiEvents()
        {
            if (weatherDropdown != null)
            {
                // The dropdown's int event binds to the index overload of SetWeather.
                weatherDropdown.onValueChanged.AddListener(SetWeather);
            }

            if (timeSlider != null)
            {
                timeSlider.onValueChanged.AddListener(SetTimeOfDay);
            }

            if (timeSimulationToggle != null)
            {
                timeSimulationToggle.onValueChanged.AddListener(SetTimeSimulation);
            }
        }

        private void UnregisterUiEvents()
        {
            if (weatherDropdown != null)
            {
                weatherDropdown.onValueChanged.RemoveListener(SetWeather);
            }

            if (timeSlider != null)
            {
                timeSlider.onValueChanged.RemoveListener(SetTimeOfDay);
            }

            if (timeSimulationToggle != null)
            {
                timeSimulationToggle.onValueChanged.RemoveListener(SetTimeSimulation);
            }
        }

        private void SyncUiFromEnviro()
        {
            EnviroWeatherModule weather = GetWeatherModule();
            if (weatherDropdown != null && weather != null)
            {
                int index = weather.Settings.weatherTypes.IndexOf(weather.targetWeatherType);
                // Left unchanged when the current target weather is not in the list.
                if (index >= 0)
                {
                    weatherDropdown.SetValueWithoutNotify(index);
                }
            }

            SyncTimeUi();

            EnviroTimeModule time = GetTimeModule();
            if (timeSimulationToggle != null && time != null)
            {
                timeSimulationToggle.SetIsOnWithoutNotify(time.Settings.simulate);
            }
        }

        private void SyncTimeUi()
        {
            EnviroTimeModule time = GetTimeModule();
            if (timeSlider != null && time != null)
            {
                // Reads Enviro's clock, so with simulation on the slider moves as time passes.
                timeSlider.SetValueWithoutNotify(time.GetTimeOfDay());
            }
        }

        private void RefreshStatus()
        {
            if (statusLabel == null)
            {
                return;
            }

            EnviroTimeModule time = GetTimeModule();
            string timeText = time != null ? time.GetTimeString() : "--:--";
            // Placeholders stand in when Enviro or its target weather is missing.
            string weatherName = string.IsNullOrEmpty(CurrentWeatherName) ? "Unavailable" : CurrentWeatherName;
            statusLabel.text = string.Format("{0}  {1}", weatherName, timeText);
        }

        private static EnviroWeatherModule GetWeatherModule()
        {
            // Returns null when no EnviroManager instance exists, and each caller checks for that
            // and skips its work.
            return EnviroManager.instance != null ? EnviroManager.instance.Weather : null;
        }

        private static EnviroTimeModule GetTimeModule()
        {
            return EnviroManager.instance != null ? EnviroManager.instance.Time : null;
        }
    }
}
