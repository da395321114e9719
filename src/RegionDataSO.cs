/*
 * Holds provinces and their city lists in an asset, filled from JSON given as text or read from a
 * file under the data folder. LoadFromSelectedJSON builds the path from selectedFilePath and
 * passes the text to LoadFromJSON. LoadFromJSON strips a leading byte order mark, deserializes a {
 * "provinces": [...] } object, and replaces the list only when that yields a list.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

[System.Serializable]
public class ProvinceData
{
    public string name;
    public List<string> cities;
}

[CreateAssetMenu(fileName = "RegionData", menuName = "ScriptableObjects/RegionData")]
public class RegionDataSO : ScriptableObject
{
    public List<ProvinceData> provinces = new List<ProvinceData>();

    public string selectedFilePath; // 当前选定的文件名

    public void LoadFromSelectedJSON()
    {
        // Application.dataPath is the Assets folder in the editor and the player data folder in a
        // build, so selectedFilePath is relative to that.
        string filePath = Application.dataPath + "/" + selectedFilePath;
        if (!File.Exists(filePath))
        {
            Debug.LogError("文件不存在：" + filePath);
            return;
        }

        string json = File.ReadAllText(filePath);
        LoadFromJSON(json);
    }

    public void LoadFromJSON(string json)
    {
        Debug.Log("正在加载 JSON 文件：" + json);

        if (string.IsNullOrEmpty(json))
        {
            Debug.LogError("JSON 为空！");
            return;
        }

        // 清理文件头部的BOM
        string cleanedJson = json.TrimStart('\uFEFF').Trim();

        // 尝试解析为 wrapper 类型（如果你的 JSON 是 { "provinces": [...] } 的格式）
        var wrapper = JsonConvert.DeserializeObject<ProvinceDataListWrapper>(cleanedJson);
        // On failure the old list is kept; the log shows at most 100 characters, so short input
        // can't make Substring throw.
        if (wrapper != null && wrapper.provinces != null)
        {
            provinces = wrapper.provinces;
            Debug.Log($"成功加载 {provinces.Count} 个省份数据。");
        }
        else
        {
            Debug.LogError("JSON 解析失败，请检查格式。前100字符：" + cleanedJson.Substring(0, Mathf.Min(100, cleanedJson.Length)));
        }
    }

    // 内部包装类
    [System.Serializable]
    private class ProvinceDataListWrapper
    {
        /// <summary>
        /// The field name must match the JSON key "provinces" for Newtonsoft to fill it.
        /// </summary>
        public List<ProvinceData> provinces;
    }
}
