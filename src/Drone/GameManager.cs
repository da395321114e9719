/*
 * Other code reads the session settings through the singleton, and the static events let
 * controllers and tasks raise and hear each other without holding references. Start applies the
 * frame rate, the language and the network flag, and restores the EVRENO pro state from
 * PlayerPrefs; ActiveEvrenoPro updates that state and notifies listeners. The fetched map list
 * turns a scene name into a map id. Destroy, quit and OnExit each log out first when network use
 * and login are both on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using JALSALOR.Foundation;
using JALSALOR.ToolKit;
using UnityEngine.Events;
using FronkonGames.Glitches.Artifacts;

namespace Drone
{
    /// <summary>
    /// Session-wide settings and flags (mode, scene, drone type, EVRENO state). It also holds the
    /// static events shared by controllers and tasks, the map lists and the logout handling.
    /// </summary>
    public class GameManager : MonoSingleton<GameManager>
    {
        /// <summary>
        /// These are static, so a subscriber stays attached until it removes itself; the tasks do
        /// that in OnDestroy.
        /// </summary>
        public static UnityAction<string, AlertInfoType> onAlertInfo;
        public static UnityAction<Operation> onOperationAction;
        public static UnityAction onRestart;
        public static UnityAction onResetPos;
        public static UnityAction onConfigSave;

        public UnityEvent<bool> onEVRENOActiveEvrenoProEvent;

        /// <summary>
        /// 全局状态判断
        /// </summary>
        public static bool IsUseNetwork;

        /// <summary>
        /// 登陆开关得
        /// </summary>
        public bool useNetwork;

        public static List<MapData> MapDatas { get; private set; } = new();
        public static List<MapData> AllMapDatas { get; private set; } = new();
        public string mainSceneName = "Main";
        public bool isEvreno;
        public bool isEvrenoPro;
        public int fps = 120;

        public override void Awake()
        {
            base.Awake();
            // Switches to full screen at the current resolution.
            Screen.SetResolution(Screen.width, Screen.height, true);
           
        }

        private void Start()
        {
            Application.targetFrameRate = fps;
            // The static copy lets static methods such as OnExit check network use without the
            // instance.
            IsUseNetwork = useNetwork;
            
            I2.Loc.LocalizationManager.CurrentLanguage = ConfigsManager.GetCurrentLanguage();
            // The EVRENO pro flag is stored in PlayerPrefs as 1 or 0 and the code as a string.
            // ActiveEvrenoPro writes both keys.
            isEvrenoPro = PlayerPrefs.GetInt("isEvrenoPro", 0) == 1;
            evreNoActiveCode = PlayerPrefs.GetString("evreNoActiveCode", "");
            // Flight records are synced from the server at start only in EVRENO mode.
            if (isEvreno)
            {
                FlightDataStorage.SyncFromServer();
            }
        }
        
        public void ActiveEvrenoPro(string code,bool isActive)
        {
            evreNoActiveCode = code;
            isEvrenoPro = isActive;
            PlayerPrefs.SetInt("isEvrenoPro", isActive ? 1 : 0);
            PlayerPrefs.SetString("evreNoActiveCode", code);
            // Listeners receive the new active state after both keys are saved.
            onEVRENOActiveEvrenoProEvent?.Invoke(isActive);
        }

        public int subViewIndex;

        public int sceneIndex;

        //比赛or训练
        public GameMode gameMode;

        //训练场景下标
        public int trainingSceneIndex;

        //场景加载唯一标识
        public string sceneName;

        //飞行方式
        public FlightStyle flightStyle;

        //飞行器类型
        public DroneType droneType;

        //预设操控场景下标
        public int evrenoDroneIndex;

        public EVRENOMode evreNoMode;
        public EVRENOExaminationMode evreNoExaminationMode;
        public int evreNoSegmentedExaminationIndex;
        public string evreNoActiveCode;

        public static bool HasLogin;


        public bool JudgeDroneTypeIsGeneral()
        {
            // The result depends on the enum name, so any DroneType whose name contains "General"
            // takes the DroneController path in GameController.
            if (droneType.ToString().Contains("General"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int GetCurrentMapId()
        {
            return GetMapId(MonoSingleton<GameManager>.Instance.sceneName);
        }

        /// <summary>
        /// Searches linearly by name. It returns -1 when no map matches, including before
        /// GetMapData has filled the list.
        /// </summary>
        public static int GetMapId(string mapName)
        {
            foreach (var mapData in MapDatas)
            {
                if (mapData.name == mapName)
                    return mapData.id;
            }

            return -1;
        }

        /// <summary>
        /// Skipped in EVRENO mode. A failed map request retries every second until it succeeds; the
        /// all-maps request is tried only once.
        /// </summary>
        public static void GetMapData()
        {
            if(MonoSingleton<GameManager>.Instance.isEvreno)
                return;
            MapRequest.GetMaps(response =>
            {
                if (response.IsSuccess)
                {
                    MapDatas = response.data;
                }
                else
                {
                    MonoSingleton<GameManager>.Instance.ExecuteLater(GetMapData, 1f);
                }
            });
            MapRequest.GetAllMaps(response =>
            {
                if (response.IsSuccess)
                {
                    AllMapDatas = response.data;
                }
            });
        }

        private void OnDestroy()
        {
            if (IsUseNetwork && HasLogin)
            {
                // The logout result is ignored, since the object is already being destroyed.
                LoginRequest.Logout(o => { });
            }
        }

        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
            if (IsUseNetwork && HasLogin)
            {
                LoginRequest.Logout(o => { });
            }
        }

        public static void OnExit()
        {
            if (IsUseNetwork && HasLogin)
            {
                // Quitting happens inside the logout callback, so it depends on that callback
                // being invoked. Without network use or login the app quits immediately.
                LoginRequest.Logout(o =>
                {
                    Application.Quit();
                });
            }
            else
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Deletes every PlayerPrefs key, including the EVRENO pro flag and code.
        /// </summary>
        [ContextMenu("CleaCache")]
        void CleaCache()
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
