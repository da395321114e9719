/*
 * Wraps Unity PlayerPrefs as one typed store for the game's persistent settings: audio volumes,
 * the helper-line toggle, the selected drone name, per-drone config JSON and difficulty,
 * per-device input config JSON, transmitter mode, language, last login details, best times per
 * scene and drone, and a user-info dictionary. Every getter reads PlayerPrefs directly and every
 * setter writes to it, so nothing is cached in memory. No method here calls PlayerPrefs.Save, so
 * values reach disk whenever Unity flushes PlayerPrefs.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public static class CacheManager
    {
        /// <summary>
        /// Key names for the fixed settings. Drone configs and difficulties use the caller's name
        /// as the key with no prefix, while device configs and best times build composite keys from
        /// these names.
        /// </summary>
        static string LanguageKey = "Language";
        static string DroneConfigKey = "DroneConfig";
        static string DeviceConfigKey = "DeviceConfig";

        static string HLineDisplayKey = "HLineConfigKey";

        static string LastUsernameKey = "LastUsernameKey";
        static string LastPasswordKey = "LastPasswordKey";
        static string CachePasswordKey = "CachePasswordKey";

        static string BackgroundVolumeKey = "BackgroundVolumeKey";

        static string FlyVolumeKey = "FlyVolumeKey";

        static string OptimalTimeKey = "OptimalTime";

        static string UserInfoKey = "UserInfoKey";

        public static void SetBackgroundVolume(float value)
        {
            PlayerPrefs.SetFloat(BackgroundVolumeKey, value);
        }

        /// <summary>
        /// Defaults to 0 when the value was never set; GetFlyVolume uses the same default.
        /// </summary>
        public static float GetBackgroundVolume()
        {
            return PlayerPrefs.GetFloat(BackgroundVolumeKey, 0);
        }

        public static void SetFlyVolume(float value)
        {
            PlayerPrefs.SetFloat(FlyVolumeKey, value);
        }

        public static float GetFlyVolume()
        {
            return PlayerPrefs.GetFloat(FlyVolumeKey, 0);
        }

        /// <summary>
        /// The flag is stored inverted: shown is saved as 0 and hidden as 1. Together with
        /// GetHLineDisplay's default of 0, a key that was never written reads as shown.
        /// </summary>
        public static void SetHLineDisplay(bool isShow)
        {
            PlayerPrefs.SetInt(HLineDisplayKey, isShow ? 0 : 1);
        }

        public static bool GetHLineDisplay()
        {
            int value = PlayerPrefs.GetInt(HLineDisplayKey, 0);
            return value == 0;
        }

        /// <summary>
        /// Uses name itself as the key with no prefix; ConfigsManager passes names such as "FPV_1".
        /// Returns null when the key is absent.
        /// </summary>
        public static string GetDroneConfig(string name)
        {
            return PlayerPrefs.GetString(name, null);
        }

        public static void SetDroneConfig(string name, string config)
        {
            PlayerPrefs.SetString(name, config);
        }

        /// <summary>
        /// Reads the key "DeviceConfig_" + name, the same key SetDeviceConfig writes; returns null
        /// when nothing was saved.
        /// </summary>
        public static string GetDeviceConfig(string name)
        {
            return PlayerPrefs.GetString(DeviceConfigKey + "_" + name, null);
        }

        /// <summary>
        /// Defaults to 1 when never set; ConfigsManager casts this int to the physics
        /// transmitter-mode enum.
        /// </summary>
        public static int GetTransmitterMode()
        {
            return PlayerPrefs.GetInt("TransmitterMode", 1);
        }

        public static void SetDroneNameConfig(string config)
        {
            PlayerPrefs.SetString(DroneConfigKey, config);
        }

        /// <summary>
        /// Returns the stored name only when it equals the string form of some DroneType member. A
        /// missing key or any value that matches no member falls back to "FPV".
        /// </summary>
        public static string GetDroneNameConfig()
        {
            if (!PlayerPrefs.HasKey(DroneConfigKey))
            {
                return "FPV";
            }

            string key = PlayerPrefs.GetString(DroneConfigKey, null);
            foreach (var enumValue in System.Enum.GetValues(typeof(DroneType)))
            {
                if (enumValue.ToString() == key)
                {
                    return key;
                }
            }

            return "FPV";
        }

        /// <summary>
        /// Difficulty is stored under the bare name (for example "FPV"), apart from the "FPV_n"
        /// config keys; a missing key gives difficulty 1.
        /// </summary>
        public static int GetDroneDifficultyConfig(string name)
        {
            if (!PlayerPrefs.HasKey(name))
            {
                return 1;
            }

            return PlayerPrefs.GetInt(name);
        }
        
        public static void SetDroneDifficultyConfig(string name, int value)
        {
            PlayerPrefs.SetInt(name, value);
        }

        public static void SetDeviceConfig(string name, string config)
        {
            PlayerPrefs.SetString(DeviceConfigKey + "_" + name, config);
        }

        public static void SetTransmitterMode(int mode)
        {
            PlayerPrefs.SetInt("TransmitterMode", mode);
        }

        /// <summary>
        /// Returns false with a null language when none was ever saved, leaving the caller to
        /// choose one.
        /// </summary>
        public static bool TryGetLanguage(out string language)
        {
            if (PlayerPrefs.HasKey(LanguageKey))
            {
                language = PlayerPrefs.GetString(LanguageKey);
                return true;
            }

            language = null;
            return false;
        }

        public static void SetLanguage(string language)
        {
            PlayerPrefs.SetString(LanguageKey, language);
        }

        public static void SetLastUsername(string username)
        {
            PlayerPrefs.SetString(LastUsernameKey, username);
        }

        public static string GetLastUsername()
        {
            return PlayerPrefs.GetString(LastUsernameKey, null);
        }

        public static void SetLastPassword(string password)
        {
            PlayerPrefs.SetString(LastPasswordKey, password);
        }

        public static string GetLastPassword()
        {
            return PlayerPrefs.GetString(LastPasswordKey, null);
        }

        /// <summary>
        /// Stored as 1 or 0; GetCachePasswordState treats any other value, including a missing key,
        /// as false.
        /// </summary>
        public static void SetCachePasswordState(bool state)
        {
            PlayerPrefs.SetInt(CachePasswordKey, state ? 1 : 0);
        }

        public static bool GetCachePasswordState()
        {
            return PlayerPrefs.GetInt(CachePasswordKey, 0) == 1 ? true : false;
        }

        /// <summary>
        /// The best-time key is "OptimalTime_&lt;scene&gt;_&lt;drone&gt;", so scene "Park" with
        /// drone "FPV" gives "OptimalTime_Park_FPV". With no record it returns false and
        /// float.MaxValue, so any finite time is smaller.
        /// </summary>
        public static bool TryOptimalTime(string scene, string drone, out float optimalTime)
        {
            string key = OptimalTimeKey + "_" + scene + "_" + drone;
            if (PlayerPrefs.HasKey(key))
            {
                optimalTime = PlayerPrefs.GetFloat(key);
                return true;
            }

            optimalTime = float.MaxValue;
            if (optimalTime < 1)
            {
                optimalTime = float.MaxValue;
            }
            return false;
        }

        public static void SetOptimalTime(string scene, string drone, float optimalTime)
        {
            PlayerPrefs.SetFloat(OptimalTimeKey + "_" + scene + "_" + drone, optimalTime);
        }

        /// <summary>
        /// Returns an empty dictionary, not null, when nothing is stored; otherwise it deserializes
        /// the stored JSON.
        /// </summary>
        public static Dictionary<string, string> GetUserInfo()
        {
            string userInfo = PlayerPrefs.GetString(UserInfoKey, null);
            if (string.IsNullOrEmpty(userInfo))
            {
                return new Dictionary<string, string>();
            }

            return userInfo.ToObject<Dictionary<string, string>>();
        }

        /// <summary>
        /// A null or empty dictionary is not written, so it cannot clear user info that was stored
        /// earlier.
        /// </summary>
        public static void SetUserInfo(Dictionary<string, string> userInfo)
        {
            if (userInfo == null || userInfo.Count == 0)
            {
                return;
            }

            PlayerPrefs.SetString(UserInfoKey,
                userInfo.ToJson());
        }
    }
}
