/*
 * Loads settings for a subclass on Awake from a file named after the runtime type; e.g. a subclass
 * GameConfig reads FolderPath/GameConfig.json. The file text becomes a JObject, which is passed
 * with the runtime type and public static binding flags to SetClassValue. The SetGlobalProperty
 * hook runs afterwards, even when the file is missing.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace JALSALOR.Foundation
{
    public class BaseConfig : MonoBehaviour
    {
        private string _folderPath;

        public virtual string FolderName { get; set; } = "Configs";
        public virtual string Format { get; set; } = "json";

        public virtual string FolderPath
        {
            get
            {
                // The path is cached after the first non-empty result, so changing FolderName
                // afterwards does not move FilePath.
                if (string.IsNullOrEmpty(_folderPath)) _folderPath = AppUtil.GetPath(FolderName);
                return _folderPath;
            }
        }

        public string FilePath => FolderPath + "/" + GetType().Name + "." + Format;

        private void Awake()
        {
            Load();
        }

        private void Load()
        {
            ReadFromFile();
            SetGlobalProperty();
        }

        public virtual void SetGlobalProperty()
        {
        }

        public void ReadFromFile()
        {
            if (File.Exists(FilePath))
            {
                var obj = File.ReadAllText(FilePath).ToObject<Newtonsoft.Json.Linq.JObject>();
                // The binding flags restrict the target to public static members of the runtime
                // type; instance fields are untouched.
                obj.SetClassValue(GetType(), BindingFlags.Static | BindingFlags.Public);
            }
            else
            {
                Debug.Log(GetType().Name + " File Not Exists: " + FilePath);
            }
        }
    }
}
