/*
 * Builds, loads and saves drone and input-device configurations on top of CacheManager, and sets
 * the UI language. Drone configs are JSON strings stored under the drone name plus a difficulty,
 * such as "FPV_1". When nothing is stored, a default comes from the DefaultDroneConfigDatas
 * resource asset or, failing that, a hard-coded ACRO config. Two drone names are tracked:
 * CurrentSetDroneConfigKey is persisted and used by LoadDroneConfig, LoadSetDroneConfig and
 * SaveDroneConfig, while SelectDroneConfigKey lives only in memory and is used by
 * LoadSelectDroneConfig and SaveSelectDroneConfig.
 */
using System;
using System.IO;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public static class ConfigsManager
    {
        /// <summary>
        /// Persisted through CacheManager, so each read goes to PlayerPrefs and yields "FPV" unless
        /// the stored value names a DroneType member.
        /// </summary>
        public static string CurrentSetDroneConfigKey
        {
            get { return CacheManager.GetDroneNameConfig(); }
            set { CacheManager.SetDroneNameConfig(value); }
        }

        /// <summary>
        /// Not persisted and starts empty; until it is assigned, keys built from it look like "_1".
        /// </summary>
        public static string SelectDroneConfigKey = "";

        /// <summary>
        /// Raised only by SaveDroneConfig, after the new JSON has been written.
        /// </summary>
        public static Action OnDroneConfigChangedEvent;

        private static DroneConfigDatas defaultDroneConfigDatas;

        /// <summary>
        /// Loaded from Resources on first access. If the asset is missing, the field stays null and
        /// the load is tried again on every access.
        /// </summary>
        public static DroneConfigDatas DefaultDroneConfigDatas
        {
            get
            {
                if (defaultDroneConfigDatas == null)
                {
                    defaultDroneConfigDatas = Resources.Load<DroneConfigDatas>("DefaultDroneConfigDatas");
                }

                return defaultDroneConfigDatas;
            }
        }

        /// <summary>
        /// Prefers the saved language. With none saved, a device language containing "chinese"
        /// selects the first entry of the localization language list and any other selects the
        /// second, so the list needs at least two entries. The choice made here is not saved.
        /// </summary>
        public static string GetCurrentLanguage()
        {
            string language;
            CacheManager.TryGetLanguage(out language);
            if (language.IsNullOrEmpty())
            {
                if (LocalizationManager.GetCurrentDeviceLanguage().ToLower().Contains("chinese"))
                {
                    language = LocalizationManager.GetAllLanguages()[0];
                }
                else
                {
                    language = LocalizationManager.GetAllLanguages()[1];
                }
            }

            return language;
        }

        /// <summary>
        /// Saves first and then switches the localization manager, so the next GetCurrentLanguage
        /// returns the same value.
        /// </summary>
        public static void SetCurrentLanguage(string language)
        {
            CacheManager.SetLanguage(language);
            LocalizationManager.CurrentLanguage = language;
        }

        /// <summary>
        /// Returns false with null when no JSON is saved for the device. Pass a loaded config to
        /// EnsureDeviceConfig to replace any null bindings.
        /// </summary>
        public static bool TryLoadDeviceConfig(string deviceName, out DeviceConfig config)
        {
            string json = CacheManager.GetDeviceConfig(deviceName);
            if (!json.IsNullOrEmpty())
            {
                config = json.ToObject<DeviceConfig>();
                return true;
            }

            config = null;
            return false;
        }

        /// <summary>
        /// A fresh device config gives the joystick axes and other switches empty bindings. The
        /// keyboard actions default to Q, E, R, the up and down arrows and A, each with index -1.
        /// </summary>
        public static DeviceConfig CreateDeviceConfig(string deviceName)
        {
            DeviceConfig deviceConfig = new DeviceConfig();
            deviceConfig.name = deviceName;
            deviceConfig.leftInputX = new JoystickBinding();
            deviceConfig.leftInputY = new JoystickBinding();
            deviceConfig.rightInputX = new JoystickBinding();
            deviceConfig.rightInputY = new JoystickBinding();
            deviceConfig.viewSwitch = new InputBinding();
            deviceConfig.fpvModeSwitch = new InputBinding();
            deviceConfig.motorSwitch = new InputBinding();
            deviceConfig.resetPos = new InputBinding();
            deviceConfig.viewKeySwitch = new InputBinding()
            {
                name = KeyCode.Q.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.Q,
                index = -1
            };
            deviceConfig.fpvModeKeySwitch = new InputBinding()
            {
                name = KeyCode.E.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.E,
                index = -1
            };
            deviceConfig.resetKeyPos = new InputBinding()
            {
                name = KeyCode.R.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.R,
                index = -1
            };
            deviceConfig.cameraUp = new InputBinding()
            {
                name = KeyCode.UpArrow.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.UpArrow,
                index = -1
            };
            deviceConfig.cameraDown = new InputBinding()
            {
                name = KeyCode.DownArrow.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.DownArrow,
                index = -1
            };
            deviceConfig.screenCaptureKey = new InputBinding()
            {
                name = KeyCode.A.ToString(),
                inputType = InputType.Keyboard,
                keyCode = KeyCode.A,
                index = -1
            };
            deviceConfig.vrParamsKey = new InputBinding();
            return deviceConfig;
        }

        /// <summary>
        /// Replaces each null binding with an empty one and leaves existing bindings as they are.
        /// Unlike CreateDeviceConfig, it does not restore the keyboard defaults, so a missing Q
        /// binding becomes empty. A null config is ignored.
        /// </summary>
        public static void EnsureDeviceConfig(DeviceConfig config)
        {
            if (config == null)
            {
                return;
            }

            if (config.leftInputX == null)
            {
                config.leftInputX = new JoystickBinding();
            }

            if (config.leftInputY == null)
            {
                config.leftInputY = new JoystickBinding();
            }

            if (config.rightInputX == null)
            {
                config.rightInputX = new JoystickBinding();
            }

            if (config.rightInputY == null)
            {
                config.rightInputY = new JoystickBinding();
            }

            if (config.viewSwitch == null)
            {
                config.viewSwitch = new InputBinding();
            }

            if (config.fpvModeSwitch == null)
            {
                config.fpvModeSwitch = new InputBinding();
            }

            if (config.motorSwitch == null)
            {
                config.motorSwitch = new InputBinding();
            }

            if (config.resetPos == null)
            {
                config.resetPos = new InputBinding();
            }

            if (config.viewKeySwitch == null)
            {
                config.viewKeySwitch = new InputBinding();
            }

            if (config.fpvModeKeySwitch == null)
            {
                config.fpvModeKeySwitch = new InputBinding();
            }

            if (config.resetKeyPos == null)
            {
                config.resetKeyPos = new InputBinding();
            }

            if (config.cameraUp == null)
            {
                config.cameraUp = new InputBinding();
            }

            if (config.cameraDown == null)
            {
                config.cameraDown = new InputBinding();
            }

            if (config.screenCaptureKey == null)
            {
                config.screenCaptureKey = new InputBinding();
            }

            if (config.vrParamsKey == null)
            {
                config.vrParamsKey = new InputBinding();
            }
        }

        /// <summary>
        /// The key is "DeviceConfig_" plus config.name, so two configs with the same name overwrite
        /// each other. config must not be null.
        /// </summary>
        public static void SaveDeviceConfig(DeviceConfig config)
        {
            CacheManager.SetDeviceConfig(config.name, config.ToJson());
        }

        /// <summary>
        /// Reads the difficulty stored under the bare drone name, defaulting to 1.
        /// </summary>
        public static int GetDroneSetDifficulty(string name)
        {
            return CacheManager.GetDroneDifficultyConfig(name);
        }
        
        public static int GetDroneSetDifficulty()
        {
            return CacheManager.GetDroneDifficultyConfig(CurrentSetDroneConfigKey);
        }


        public static void SaveDroneSetDifficulty(string name, int difficulty)
        {
            CacheManager.SetDroneDifficultyConfig(name, difficulty);
        }

        /// <summary>
        /// Appends the drone's saved difficulty: "FPV" with saved difficulty 2 gives "FPV_2", and
        /// with none saved it gives "FPV_1".
        /// </summary>
        public static string GetDroneOrDifficultySetName(this string name)
        {
            return name + "_" + GetDroneSetDifficulty(name);
        }

        /// <summary>
        /// Builds the same suffix form from an explicit index, ignoring the saved difficulty.
        /// </summary>
        public static string GetDroneOrDifficultySetName(this string name, int index )
        {
            return name + "_" + index;
        }

        /// <summary>
        /// In Competition mode the difficulty is fixed at 3 (for example "FPV_3") whatever the
        /// saved one is; otherwise the saved difficulty is used. Missing JSON falls back to
        /// DefaultDroneConfig for the same key. The transmitter mode is then always taken from
        /// CacheManager, overriding whatever the stored or default config held.
        /// </summary>
        public static DroneConfig LoadSelectDroneConfig()
        {
            string json = "";
            if (GameManager.Instance.gameMode == GameMode.Competition)
            {
                json = CacheManager.GetDroneConfig(SelectDroneConfigKey.GetDroneOrDifficultySetName(3));
                Debug.LogWarning(SelectDroneConfigKey.GetDroneOrDifficultySetName(3));
            }
            else
            {
                json = CacheManager.GetDroneConfig(SelectDroneConfigKey.GetDroneOrDifficultySetName());
            }

            DroneConfig config = null;
            if (json.IsNullOrEmpty())
            {
                config = DefaultDroneConfig(GameManager.Instance.gameMode == GameMode.Competition
                    ? SelectDroneConfigKey.GetDroneOrDifficultySetName(3)
                    : SelectDroneConfigKey.GetDroneOrDifficultySetName());
            }
            else
            {
                config = json.ToObject<DroneConfig>();
            }

            config.ratesConfig.mode = (LeafDronePhysics.YeTransmitterMode)CacheManager.GetTransmitterMode();
            return config;
        }

        /// <summary>
        /// Loads the current drone's config at an explicit difficulty, or the default for that key.
        /// Unlike LoadSelectDroneConfig, it leaves the transmitter mode as stored.
        /// </summary>
        public static DroneConfig LoadSetDroneConfig(int difficultyIndex)
        {
            string json = CacheManager.GetDroneConfig(CurrentSetDroneConfigKey.GetDroneOrDifficultySetName(difficultyIndex));
            if (json.IsNullOrEmpty())
            {
                return DefaultDroneConfig(CurrentSetDroneConfigKey.GetDroneOrDifficultySetName(difficultyIndex));
            }
            else
            {
                return json.ToObject<DroneConfig>();
            }
        }

        /// <summary>
        /// Works like LoadSetDroneConfig but uses the drone's saved difficulty.
        /// </summary>
        public static DroneConfig LoadDroneConfig()
        {
            string json = CacheManager.GetDroneConfig(CurrentSetDroneConfigKey.GetDroneOrDifficultySetName());
            if (json.IsNullOrEmpty())
            {
                return DefaultDroneConfig(CurrentSetDroneConfigKey.GetDroneOrDifficultySetName());
            }
            else
            {
                return json.ToObject<DroneConfig>();
            }
        }

        /// <summary>
        /// Looks the key up in the default asset. If the asset is missing or FindDroneConfig
        /// returns null, it builds a new config with zero attitude PID gains, altitude P and D of
        /// 25, Mode2 rates and a field of view of 90.
        /// </summary>
        public static DroneConfig DefaultDroneConfig(string name)
        {
            var config = DefaultDroneConfigDatas?.FindDroneConfig(name);
            if (config == null)
            {
                config = new DroneConfig();
                config.flightConfig = LeafDronePhysics.YeDronePhysicsFlightConfiguration.ACRO;
                config.physicsConfig = new LeafDronePhysics.YeDronePhysicsConfiguration()
                {
                    thrust = 15, //拉力
                    mass = 0.4f, //质量
                    drag = 0.7f, //阻力
                    angularDrag = 0.1f, //角阻力
                    p = 0,
                    i = 0,
                    d = 0,
                    pAltitude = 25,
                    iAltitude = 0,
                    dAltitude = 25
                };
                config.ratesConfig = new LeafDronePhysics.YeRatesConfiguration()
                {
                    proportionalGain = 8, //油门    
                    exponentialGain = 250, //指数
                    maxAngle = 45, //最大角度
                    mode = LeafDronePhysics.YeTransmitterMode.Mode2
                };
                config.cmaFov = 90;
                config.cmaOffset = -30;
            }

            return config;
        }

        /// <summary>
        /// Writes under the selected drone with its saved difficulty suffix and raises no change
        /// event.
        /// </summary>
        public static void SaveSelectDroneConfig(DroneConfig config)
        {
            CacheManager.SetDroneConfig(SelectDroneConfigKey.GetDroneOrDifficultySetName(), config.ToJson());
        }

        /// <summary>
        /// Writes under the current drone with its saved difficulty, then notifies
        /// OnDroneConfigChangedEvent listeners.
        /// </summary>
        public static void SaveDroneConfig(DroneConfig config)
        {
            CacheManager.SetDroneConfig(CurrentSetDroneConfigKey.GetDroneOrDifficultySetName(), config.ToJson());
            OnDroneConfigChangedEvent?.Invoke();
        }
        
        /// <summary>
        /// Writes json to path, creating the parent directory if needed and deleting any existing
        /// file first; the success message is logged after the write.
        /// </summary>
        static void SaveConfig(string json,string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
            if(File.Exists(path))
            {
                File.Delete(path);
            }
            
            File.WriteAllText(path, json);
            
            Debug.Log("设备配置保存成功："+path);
        }

    }
}
