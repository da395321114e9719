/*
 * Drives a province dropdown and a dependent city dropdown from RegionDataSO and reports each
 * selection through onSelectionChanged as "province,city" or as the province alone. Start builds a
 * name-to-cities map, fills the province list and selects the first entry. Each province change
 * refills the city list behind a leading "无" option. The updating flag silences OnCityChanged
 * while code rewrites the city list. SetSelection parses a combined string back into both
 * dropdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RegionSelectorUI : MonoBehaviour
{
 
    
    [Header("数据源")]
    public RegionDataSO regionData;
    
    [Header("UI 引用")]
    public Dropdown provinceDropdown;
    public Dropdown cityDropdown;
    
    [Header("事件（参数：组合字符串 省份,城市；若无城市则只有省份）")]
    public UnityEvent<string> onSelectionChanged;
    
    // 无城市省份集合
    private HashSet<string> noCityProvinces = new HashSet<string>
    {
        "北京市", "天津市", "上海市", "重庆市", "香港", "澳门", "台湾", "其他"
    };
    
    /// <summary>
    /// This option is first in every city list; choosing it counts as no city in
    /// FireSelectionChanged.
    /// </summary>
    private const string CITY_NONE = "无";
    
    // 内部数据字典： 省份名 -> 城市列表（不含"无"）
    private Dictionary<string, List<string>> provinceCityMap = new Dictionary<string, List<string>>();
    /// <summary>
    /// True while code rewrites the city dropdown, so OnCityChanged returns instead of reporting a
    /// half-built list.
    /// </summary>
    private bool updating = false;

    void Start()
    {
        if (regionData == null)
        {
            Debug.LogError("未指定 RegionDataSO，请在 Inspector 中赋值！");
            return;
        }
        
        BuildDataMap();
        FillProvinceDropdown();
        
        provinceDropdown.onValueChanged.AddListener(OnProvinceChanged);
        cityDropdown.onValueChanged.AddListener(OnCityChanged);
        
        // 默认选中第一个省份（值已为0时不触发事件，故直接填充其城市）
        provinceDropdown.SetValueWithoutNotify(0);
        OnProvinceChanged(0);
    }

    /// <summary>
    /// 将 SO 数据转为内部字典（省份名 -> 城市列表，不包含"无"）
    /// </summary>
    private void BuildDataMap()
    {
        provinceCityMap.Clear();
        foreach (var prov in regionData.provinces)
        {
            // 确保cities不为null
            if (prov.cities == null)
                prov.cities = new List<string>();
                
            // A later province with the same name replaces an earlier one; the map holds the
            // asset's own lists, not copies, and null lists are replaced in the asset too.
            provinceCityMap[prov.name] = prov.cities;
        }
        if(!provinceCityMap.ContainsKey("其他"))
        {
            // This guarantees the "其他" choice exists even when the data has none.
            provinceCityMap["其他"] = new List<string>();
        }
            
    }

    private void FillProvinceDropdown()
    {
        List<string> provinceNames = new List<string>(provinceCityMap.Keys);
        provinceDropdown.ClearOptions();
        provinceDropdown.AddOptions(provinceNames);
    }

    // 省份切换事件
    private void OnProvinceChanged(int index)
    {
        // The name comes from the option text, so the dropdown's options decide which province is
        // meant.
        string province = provinceDropdown.options[index].text;
        bool isNoCityProvince = noCityProvinces.Contains(province);
        
        updating = true;
        
        if (isNoCityProvince)
        {
            // 无城市省份：城市框只留"无"
            cityDropdown.ClearOptions();
            cityDropdown.AddOptions(new List<string> { CITY_NONE });
            cityDropdown.value = 0;
        }
        else
        {
            // 有城市省份：填充城市列表
            if (provinceCityMap.TryGetValue(province, out List<string> cities))
            {
                // 构建包含"无"的完整城市列表
                List<string> allOptions = new List<string> { CITY_NONE };
                // A province with an empty city list still gets the single "无" option.
                if (cities != null && cities.Count > 0)
                {
                    allOptions.AddRange(cities);
                }
                cityDropdown.ClearOptions();
                cityDropdown.AddOptions(allOptions);
                cityDropdown.value = 0; // 默认选中"无"
            }
            else
            {
                // 未知省份，安全处理
                cityDropdown.ClearOptions();
                cityDropdown.AddOptions(new List<string> { CITY_NONE });
                cityDropdown.value = 0;
            }
        }
        
        updating = false;
        FireSelectionChanged(); // 设置下拉框本身会触发city的值变化事件
    }

    // 城市选中改变事件
    private void OnCityChanged(int index)
    {
        // This returns during the rewrites in OnProvinceChanged and SetSelection, which fire the
        // event themselves afterwards.
        if (updating)
            return;
        
        FireSelectionChanged();
    }

    /// <summary>
    /// 触发选择变更事件，传出"省份,城市"或"省份"（无城市时）
    /// </summary>
    private void FireSelectionChanged()
    {
        string province = provinceDropdown.options[provinceDropdown.value].text;
        string city = "";
        
        // 正确获取城市值（只有当城市框有选项时才获取）
        if (cityDropdown.options.Count > 0)
        {
            string cityOption = cityDropdown.options[cityDropdown.value].text;
            // 如果选中的不是"无"，则使用城市值
            if (cityOption != CITY_NONE)
            {
                city = cityOption;
            }
        }
        
        // 构建组合字符串：省份,城市 或 省份（无城市时）
        string combined = string.IsNullOrEmpty(city) ? province : province + "," + city;
        onSelectionChanged?.Invoke(combined);
    }

    // 对外方法：设置选中
    /// <summary>
    /// 根据组合字符串设置省市选择。
    /// - 有城市省份：必须使用"省份,城市"格式，如"广东省,广州市"
    /// - 无城市省份（北京市、天津市、上海市、重庆市、香港、澳门、台湾、其他）：可直接传入省份名
    /// </summary>
    /// <param name="combined">组合字符串</param>
    public void SetSelection(string combined)
    {
        if (string.IsNullOrEmpty(combined))
        {
            Debug.LogWarning("SetSelection 传入空字符串，忽略。");
            return;
        }
        
        // 直接匹配已知省份名，从最长的省份名开始匹配
        var sortedProvinces = provinceCityMap.Keys.ToList();
        sortedProvinces.Sort((a, b) => b.Length.CompareTo(a.Length)); // 按长度降序，先匹配更长的省份名
        
        string matchedProvince = null;
        string city = "";
        
        foreach (var province in sortedProvinces)
        {
            // The first match in the longest-first order wins, so a name that is a prefix of a
            // longer one can't take its place.
            if (combined.StartsWith(province))
            {
                matchedProvince = province;
                // 提取城市部分：去掉省份部分和分隔符
                city = combined.Substring(province.Length).Trim().TrimStart(',').Trim();
                break;
            }
        }
        
        if (matchedProvince == null)
        {
            Debug.LogError($"无法解析省份，输入字符串：{combined}");
            return;
        }
        
        // 设置省份
        int provinceIndex = provinceDropdown.options.FindIndex(opt => opt.text == matchedProvince);
        if (provinceIndex < 0)
        {
            Debug.LogError($"未找到省份：{matchedProvince}");
            return;
        }
        
        updating = true;
        // Setting a different index runs OnProvinceChanged at once, which refills the city list
        // for this province, fires an event and clears updating before the city is chosen below.
        provinceDropdown.value = provinceIndex;
        
        // 设置城市
        if (noCityProvinces.Contains(matchedProvince))
        {
            // 无城市省份：直接选"无"
            if (cityDropdown.options.Count > 0 && cityDropdown.options[0].text == CITY_NONE)
            {
                cityDropdown.value = 0;
            }
        }
        else
        {
            // 有城市省份：查找并选中对应城市
            if (!string.IsNullOrEmpty(city))
            {
                // The search runs in the freshly filled list, where index 0 is "无", so a found
                // city is at index 1 or later.
                int cityIndex = cityDropdown.options.FindIndex(opt => opt.text == city);
                if (cityIndex >= 0)
                {
                    cityDropdown.value = cityIndex;
                }
                else
                {
                    Debug.LogWarning($"未找到城市：{city}，省份：{matchedProvince}，将选“无”");
                    if (cityDropdown.options.Count > 0 && cityDropdown.options[0].text == CITY_NONE)
                    {
                        cityDropdown.value = 0;
                    }
                }
            }
            else if (cityDropdown.options.Count > 0 && cityDropdown.options[0].text == CITY_NONE)
            {
                cityDropdown.value = 0;
            }
        }
        
        updating = false;
        // This fires again with the final pair, so listeners receive the complete selection last.
        FireSelectionChanged();
    }
}
