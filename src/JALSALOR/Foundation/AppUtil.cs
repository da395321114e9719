/*
 * Turns the app version string into one integer code, and builds file paths under a root folder
 * chosen by platform.
 */
using System.Text.RegularExpressions;
using UnityEngine;


namespace JALSALOR.Foundation
{
    public class AppUtil
    {
        public static int GetVersionCode()
        {
            string version = UnityEngine.Application.version;

            var match = Regex.Match(version, @"^(\d+)\.(\d+)\.(\d+)$");
            if (!match.Success)
            {
                Debug.LogFormat("AppUtil, GetVersionCode, version is invalid, version={0}", version);
                // Any version that is not exactly three dot-separated numbers, such as 1.2 or
                // 1.2.3b, gets the fixed code 1000.
                return 1000;
            }
            var groups = match.Groups;
            var v1 = int.Parse(groups[1].Value);
            var v2 = int.Parse(groups[2].Value);
            var v3 = int.Parse(groups[3].Value);

            // Each part gets its own decimal slot, so 1.2.3 gives 1*100000 + 2*1000 + 3 = 102003;
            // codes stay ordered only while minor is below 100 and patch is below 1000.
            return v1 * 100000 + v2 * 1000 + v3;
        }

        public static string GetPath(string name)
        {
            string root;
            // The editor and the Windows player use the streaming assets folder; every other
            // platform uses the persistent data folder.
            if (UnityEngine.Application.isEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
            {
                root = UnityEngine.Application.streamingAssetsPath;
            }
            else
            {
                root = UnityEngine.Application.persistentDataPath;
            }
            return root + "/" + name;
        }
    }
}
