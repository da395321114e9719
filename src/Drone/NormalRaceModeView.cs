/*
 * Player-side race selection. It uses the same race, scene and drone dropdown chain as the admin
 * panel, but the selected map's status enables a start button instead of setting a toggle. Init
 * wires the listeners and then calls UpdateRaceDropdown, which starts the chain that sets
 * selectedMapData. Pressing start writes the drone and map choice into GameManager and loads the
 * scene mapped from the map id.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Button = UnityEngine.UI.Button;
using Dropdown = UnityEngine.UI.Dropdown;
using Text = UnityEngine.UI.Text;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
  public class NormalRaceModeView : UIView
  {
    /// <summary>
    /// Maps with an id at or above this value count as race maps.
    /// </summary>
    public int raceGreaterID = 10;

    /// <summary>
    /// Maps a map id to the scene to load; an id that is missing here, or mapped to an empty name,
    /// stops the start click before any loading begins.
    /// </summary>
    public Dictionary<int, string> raceLoadSceneNameDict = new Dictionary<int, string>();


    public Image bgImage;

    public LoadingView loadingView;

    public Button   startBtn;
    public RectTransform contentTrans;
    public CanvasGroup   canvasGroup;

    [Header("Dropdowns")]
    public Dropdown raceDropdown;
    public Dropdown sceneDropdown;
    public Dropdown droneDropdown;

    /// <summary>
    /// Holds one inner list per race, indexed in the same order as the race dropdown's options.
    /// </summary>
    public List<List<MapData>> raceMapDatas;
    public MapData             selectedMapData;
    public string              selectedRaceName;


    public Dictionary<DroneType, string> droneNameDict = new Dictionary<DroneType, string>();


    public List<MapData> allMapDatas => GameManager.AllMapDatas;


    public Sprite bgSprite;

    public List<GameObject> drones;

    public RankingView rankingView;


    public override void Init()
    {
      base.Init();

      IsShow = false;

      startBtn.onClick.AddListener(OnStartClick);


      sceneDropdown.onValueChanged.AddListener(index =>
      {
        // The map is matched by display text, so when two maps share a name the first one in the
        // list is chosen.
        MapData mapData = allMapDatas.Find(v => v.name == sceneDropdown.options[index].text);

        selectedMapData   = mapData;
        // Only status 0 marks a map as open; any other value disables the start button.
        startBtn.interactable = mapData.status == 0;

        UpdateDroneDropdown();

        rankingView.ShowIndex(true, selectedMapData.id);
      });

      raceDropdown.onValueChanged.AddListener(index =>
      {
        // Setting value to 0 raises no change event when it already was 0, so the scene listener
        // is invoked explicitly to keep selectedMapData in step with the race.
        sceneDropdown.ClearOptions();
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(); //创建新的optionData集合 赋值给Dropdown  
        for (int i = 0; i < raceMapDatas[index].Count; i++)
        {
          Dropdown.OptionData data = new Dropdown.OptionData(); //创建option实例来添加到数据条中  
          data.text = raceMapDatas[index][i].name;
          options.Add(data);
        }

        sceneDropdown.options = options;
        sceneDropdown.value   = 0;
        sceneDropdown.onValueChanged?.Invoke(0);
      });


      UpdateRaceDropdown();
    }


    /// <summary>
    /// Shows a single localized entry for the selected map's drone model; this throws if
    /// droneNameDict lacks that model.
    /// </summary>
    public void UpdateDroneDropdown()
    {
      droneDropdown.ClearOptions();
      droneDropdown.AddOptions(new List<Dropdown.OptionData>
      {
        new Dropdown.OptionData {text = LocalizationManager.GetTranslation(droneNameDict[(DroneType)selectedMapData.model])},
      });
    }


    /// <summary>
    /// Example: with raceGreaterID 10, maps with ids 10, 11 and 12 and extAttr A, B and A give
    /// raceMapDatas [[10, 12], [11]] and race options A and B.
    /// </summary>
    public void UpdateRaceDropdown()
    {
      raceDropdown.ClearOptions();
      List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(); //创建新的optionData集合 赋值给Dropdown  


      raceMapDatas = new List<List<MapData>>();
      
      foreach (IGrouping<string, MapData> mapDatas in allMapDatas.FindAll(v => v.id >= raceGreaterID).GroupBy(v => v.extAttr))
      {
        List<MapData> list = new List<MapData>();

        foreach (MapData mapData in mapDatas)
        {
          list.Add(mapData);
        }

        raceMapDatas.Add(list);
      }

      for (int i = 0; i < raceMapDatas.Count; i++)
      {
        Dropdown.OptionData data = new Dropdown.OptionData(); //创建option实例来添加到数据条中  
        data.text = raceMapDatas[i][0].extAttr;
        options.Add(data);
      }

      raceDropdown.options = options;
      raceDropdown.value   = 0;
      // With no race maps the chain is not started, so selectedMapData can stay null, and Show
      // guards against that.
      if (raceMapDatas.Count > 0)
      {
        raceDropdown.onValueChanged?.Invoke(0);
      }
    }


    void ChangeBGImage()
    {
      bgImage.sprite = bgSprite;
    }


    void OnDroneChange(int index)
    {
      for (int i = 0; i < drones.Count; i++)
      {
        drones[i].SetActive(index == i);
      }
    }


    void OnStartClick()
    {
      // The map's model number is cast to DroneType, and that enum name becomes the drone config
      // key.
      GameManager.Instance.droneType      = (DroneType)selectedMapData.model;
      ConfigsManager.SelectDroneConfigKey = GameManager.Instance.droneType.ToString();
      // Race starts are fixed to Speed flight style and single-player mode.
      GameManager.Instance.flightStyle    = FlightStyle.Speed;
      GameManager.Instance.gameMode       = GameMode.Single;

      // These GameManager fields are written before the scene lookup, so they keep the new values
      // even when the load is aborted below.
      GameManager.Instance.sceneIndex = selectedMapData.id;
      GameManager.Instance.sceneName  = selectedMapData.name;

      if (!raceLoadSceneNameDict.TryGetValue(selectedMapData.id, out string sceneName) || string.IsNullOrEmpty(sceneName))
      {
        Debug.LogError($"[NormalRaceModeView] raceLoadSceneNameDict 中找不到 selectedMapData.id={selectedMapData.id} 对应的场景名，转场中止。");
        return;
      }

      SceneLoader.Load(sceneName, loadingView);
    }


    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Removes the listener that Init added to the start button.
      startBtn.onClick.RemoveAllListeners();
 
    }


    public override void Show(bool isShow = true, UnityAction finished = null)
    {
      if (isShow)
      {
        // Showing before any map is selected skips the drone model but still sets the background.
        if (selectedMapData != null)
        {
          OnDroneChange(selectedMapData.model);
        }

        ChangeBGImage();
      }

      // A repeated call with the same state returns here, so the offsets are applied once per
      // change.
      if (IsShow == isShow)
      {
        return;
      }

      IsShow = isShow;

      // On show the start button moves up 200 and the content moves down 200 over 0.3 seconds;
      // hiding reverses both moves.
      float offsetY = 200;
      float time    = 0.3f;

      RectTransform startBtnTrans = startBtn.transform as RectTransform;

      Vector2 contentPos  = contentTrans.anchoredPosition;
      Vector2 startBtnPos = startBtnTrans.anchoredPosition;

      if (isShow)
      {
        startBtnTrans.DOAnchorPosY(startBtnPos.y + offsetY, time);
        contentTrans.DOAnchorPosY(contentPos.y - offsetY, time);

        canvasGroup.DOFade(1, time).OnComplete(() => { canvasGroup.Show(); });
      }
      else
      {
        startBtnTrans.DOAnchorPosY(startBtnPos.y - offsetY, time);
        contentTrans.DOAnchorPosY(contentPos.y + offsetY, time);

        canvasGroup.DOFade(0, time).OnComplete(() => { canvasGroup.Show(false); });
      }
    }
  }
}
