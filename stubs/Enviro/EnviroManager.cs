// Stand-in for Enviro 3's manager with its weather and time modules: a weather list and the weather changed to, a time of day that advances with the loop while simulated.
using System.Collections.Generic;
using UnityEngine;

namespace Enviro
{
    /// <summary>A weather preset; its asset name is the weather's name.</summary>
    public class EnviroWeatherType : ScriptableObject { }

    [System.Serializable]
    public class EnviroWeatherSettings
    {
        public List<EnviroWeatherType> weatherTypes = new List<EnviroWeatherType>();
    }

    public class EnviroWeatherModule : ScriptableObject
    {
        public EnviroWeatherSettings Settings = new EnviroWeatherSettings();
        /// <summary>The weather the sky is changing to (null before the first change).</summary>
        public EnviroWeatherType targetWeatherType;

        public void ChangeWeather(EnviroWeatherType type)
        {
            if (type != null) targetWeatherType = type;
        }
    }

    [System.Serializable]
    public class EnviroTimeSettings
    {
        /// <summary>While set, the time of day advances by one day a cycle.</summary>
        public bool simulate;
        public float cycleLengthInMinutes = 10f;
    }

    public class EnviroTimeModule : ScriptableObject
    {
        public EnviroTimeSettings Settings = new EnviroTimeSettings();
        private float hours = 12f;

        /// <summary>Hours in [0, 24).</summary>
        public float GetTimeOfDay() => hours;

        public void SetTimeOfDay(float timeOfDay) => hours = Mathf.Repeat(timeOfDay, 24f);

        /// <summary>"HH:mm".</summary>
        public string GetTimeString()
        {
            int minutes = Mathf.FloorToInt(hours * 60f) % (24 * 60);
            return string.Format("{0:00}:{1:00}", minutes / 60, minutes % 60);
        }

        internal void Advance(float seconds)
        {
            if (!Settings.simulate || Settings.cycleLengthInMinutes <= 0f) return;
            SetTimeOfDay(hours + 24f * seconds / (Settings.cycleLengthInMinutes * 60f));
        }
    }

    public class EnviroManager : MonoBehaviour
    {
        public static EnviroManager instance { get; private set; }

        public EnviroWeatherModule Weather;
        public EnviroTimeModule Time;

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void Update()
        {
            if (instance == this && Time != null) Time.Advance(UnityEngine.Time.deltaTime);
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
