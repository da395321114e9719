using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// The store of recorded screen captures: one entry (name and file path) per video, kept in
    /// ScreenCaptures/captures.json under persistentDataPath.
    /// </summary>
    public static class ScreenCaptureTool
    {
        [Serializable]
        public class CaptureSaveData
        {
            public string name;
            public string path;
        }

        [Serializable]
        private class CaptureList
        {
            public List<CaptureSaveData> captures = new List<CaptureSaveData>();
        }

        public static string MetadataPath => Path.Combine(Application.persistentDataPath, "ScreenCaptures", "captures.json");

        /// <summary>
        /// Entries in the order they were recorded; an empty list when there is no metadata yet.
        /// </summary>
        public static List<CaptureSaveData> LoadAllCaptureData()
        {
            if (!File.Exists(MetadataPath))
            {
                return new List<CaptureSaveData>();
            }

            var list = JsonUtility.FromJson<CaptureList>(File.ReadAllText(MetadataPath));
            return list?.captures ?? new List<CaptureSaveData>();
        }

        /// <summary>
        /// Deletes the video file and its entry. False when neither existed or the file could not
        /// be deleted.
        /// </summary>
        public static bool DeleteVideoFileAndMetadata(string path)
        {
            var list = new CaptureList { captures = LoadAllCaptureData() };
            bool found = list.captures.RemoveAll(v => v.path == path) > 0;
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    found = true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            if (found)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(MetadataPath));
                File.WriteAllText(MetadataPath, JsonUtility.ToJson(list, true));
            }

            return found;
        }
    }
}
