// Stand-in for the Unity engine's Application: paths (movable by environment variables), platform, version, URL opening and quitting.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, OpenHarmony
    }

    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>The platform the game believes it runs on; the stand-in acts as the Windows player.</summary>
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor { get; internal set; }
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isFocused => true;
        public static string version { get; internal set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Program";
        public static string unityVersion => "2022.3.0f1";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>URLs the game asked the system to open, newest last.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        /// <summary>
        /// Only records the URL in openedUrls, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => openedUrls.Add(url);

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>True for a scene that has a registered builder.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IndexOf(levelName) >= 0;

        private static string _root;

        /// <summary>The game's root folder: UNITY_DATA_PATH, else the folder above this program that holds Assembly-CSharp.csproj.</summary>
        public static string dataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (!string.IsNullOrEmpty(env)) return env;
                if (_root != null) return _root;
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Assembly-CSharp.csproj"))) dir = dir.Parent;
                _root = (dir ?? new DirectoryInfo(Directory.GetCurrentDirectory())).FullName.Replace('\\', '/');
                return _root;
            }
        }

        public static string streamingAssetsPath =>
            Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH") is string s && s.Length > 0 ? s : dataPath + "/StreamingAssets";

        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                var path = !string.IsNullOrEmpty(env) ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, productName);
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var path = Path.Combine(persistentDataPath, "Temp");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static void Quit() => Quit(0);

        /// <summary>
        /// The exit code is ignored and the process keeps running. This stub only sets
        /// QuitRequested once, sends OnApplicationQuit, raises quitting and saves PlayerPrefs,
        /// whereas Unity shuts the player down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (Stubs.Player.QuitRequested) return;
            Stubs.Player.QuitRequested = true;
            Stubs.Engine.SendAll("OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception) { }
        }
    }
}
