/*
 * Admin panel for race maps. It groups the shared map list into races and fills three chained
 * dropdowns. A toggle lets the admin open or close the chosen map for racing. Init wires the
 * listeners first and then calls UpdateRaceDropdown. That call invokes the race listener, which
 * fills the scene dropdown and invokes the scene listener. The scene listener sets
 * selectedMapData, syncs the toggle, and refreshes the drone entry and the ranking. Show reads
 * selectedMapData as set by that chain.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI_Dropdown = UnityEngine.UI.Dropdown;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using Button = UnityEngine.UI.Button;
using UI_Image = UnityEngine.UI.Image;
using UI_Text = UnityEngine.UI.Text;

namespace Drone
{
  public class AdminRaceModeView : UIView
  {
    /// <summary>
    /// Maps with an id at or above this value count as race maps; maps with lower ids appear in
    /// none of the dropdowns.
    /// </summary>
    public int raceGreaterID = 10;


    public UI_Image bgImage;

    public LoadingView loadingView;

    public Toggle   raceToggle;
    public RectTransform contentTrans;
    public CanvasGroup   canvasGroup;

    [Header("Dropdowns")]
    public UI_Dropdown raceDropdown;
    public UI_Dropdown sceneDropdown;
    public UI_Dropdown droneDropdown;

    /// <summary>
    /// Holds one inner list per race, in the order GroupBy first meets each extAttr value, so an
    /// index into the outer list matches the race dropdown's option index.
    /// </summary>
    public List<List<MapData>> raceMapDatas;
    public MapData             selectedMapData;
    public string              selectedRaceName;


    /// <summary>
    /// Maps a drone type to the translation term for its name; UpdateDroneDropdown throws
    /// KeyNotFoundException if the selected map's model has no entry here.
    /// </summary>
    public Dictionary<DroneType, string> droneNameDict = new Dictionary<DroneType, string>();


    public List<MapData> allMapDatas => GameManager.AllMapDatas;


    public Sprite bgSprite;

    public List<GameObject> drones;

    public RankingView rankingView;

    public override void Init()
    {
      base.Init();

      IsShow = false;

      raceToggle.onValueChanged.AddListener(v =>
      {
        // The toggle stays locked until a server callback unlocks it, so the admin cannot click it
        // again while a request is pending.
        raceToggle.interactable = false;
        if (v)
        {
          // Status 0 is the value the scene listener reads as on, so the toggle and the server
          // agree after the reply.
          MapRequest.ChangeMapStatus(selectedMapData.id, 0, _ => { raceToggle.interactable = true; });
        }
        else
        {
          // Switching off sends status 1 and clears the map's scores in parallel; only the score
          // callback reloads the ranking and unlocks the toggle, so the status reply is not waited
          // for.
          MapRequest.ChangeMapStatus(selectedMapData.id, 1,
            _ => { });

          MapRequest.ClearMapScore(selectedMapData.id, 0, _ =>
          {
            rankingView.ShowIndex(true, selectedMapData.id);

            raceToggle.interactable = true;
          });
        }
      });


      sceneDropdown.onValueChanged.AddListener(index =>
      {
        // The map is found by matching the option's display text against map names, so when two
        // maps share a name the first one in the list is chosen.
        MapData mapData = allMapDatas.Find(v => v.name == sceneDropdown.options[index].text);

        selectedMapData = mapData;
        // Browsing only shows the map's state: the toggle is set without notifying, so only the
        // admin's own click on it sends a status request or clears scores.
        raceToggle.SetIsOnWithoutNotify(mapData.status == 0);

        UpdateDroneDropdown();

        rankingView.ShowIndex(true, selectedMapData.id);
      });

      raceDropdown.onValueChanged.AddListener(index =>
      {
        // Setting value to 0 raises no change event when it already was 0, so the listener is
        // invoked explicitly and selectedMapData follows the newly chosen race.
        sceneDropdown.ClearOptions();
        List<UI_Dropdown.OptionData> options = new List<UI_Dropdown.OptionData>(); //创建新的optionData集合 赋值给Dropdown  
        for (int i = 0; i < raceMapDatas[index].Count; i++)
        {
          UI_Dropdown.OptionData data = new UI_Dropdown.OptionData(); //创建option实例来添加到数据条中  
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
    /// Shows a single localized entry for the drone model tied to the selected map; the dropdown
    /// only displays it and offers no choice.
    /// </summary>
    public void UpdateDroneDropdown()
    {
      droneDropdown.ClearOptions();
      droneDropdown.AddOptions(new List<UI_Dropdown.OptionData>
      {
        new UI_Dropdown.OptionData {text = LocalizationManager.GetTranslation(droneNameDict[(DroneType)selectedMapData.model])},
      });
    }


    /// <summary>
    /// Example: with raceGreaterID 10, maps with ids 9, 10, 11 and 12 and extAttr A, A, B and A
    /// give raceMapDatas [[10, 12], [11]] and race options A and B. Map 9 is filtered out, and each
    /// option text is the extAttr of its group's first map.
    /// </summary>
    public void UpdateRaceDropdown()
    {
      raceDropdown.ClearOptions();
      List<UI_Dropdown.OptionData> options = new List<UI_Dropdown.OptionData>(); //创建新的optionData集合 赋值给Dropdown  


      raceMapDatas = new List<List<MapData>>();

      var group = allMapDatas.FindAll(v => v.id >= raceGreaterID).GroupBy(v => v.extAttr);
      foreach (IGrouping<string, MapData> mapDatas in group)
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
        UI_Dropdown.OptionData data = new UI_Dropdown.OptionData(); //创建option实例来添加到数据条中  
        data.text = raceMapDatas[i][0].extAttr;
        options.Add(data);
      }

      raceDropdown.options = options;
      raceDropdown.value   = 0;
      // With no race maps the listener chain is not started, so selectedMapData keeps whatever
      // value it had before.
      if (raceMapDatas.Count > 0)
      {
        raceDropdown.onValueChanged?.Invoke(0);
      }
    }


    void ChangeBGImage()
    {
      bgImage.sprite = bgSprite;
    }


    /// <summary>
    /// Activates only the drone model whose list index equals the given number; an index outside
    /// the list hides every model.
    /// </summary>
    void OnDroneChange(int index)
    {
      for (int i = 0; i < drones.Count; i++)
      {
        drones[i].SetActive(index == i);
      }
    }


    void OnStartClick()
    {
    }


    public override void Show(bool isShow = true, UnityAction finished = null)
    {
      // The drone model and the background are refreshed before the state check, so they update
      // even when the view is already shown.
      if (isShow)
      {
        OnDroneChange(selectedMapData.model);
        ChangeBGImage();
      }

      // A repeated call with the same state returns here, so the slide offsets are applied once
      // per change and the panels do not drift further each call.
      if (IsShow == isShow)
      {
        return;
      }

      IsShow = isShow;

      // On show the toggle moves up 200 and the content moves down 200 over 0.3 seconds; hiding
      // reverses both moves from their current positions.
      float offsetY = 200;
      float time    = 0.3f;

      RectTransform raceToggleTrans = raceToggle.transform as RectTransform;

      Vector2 contentPos     = contentTrans.anchoredPosition;
      Vector2 raceTogglePost = raceToggleTrans.anchoredPosition;

      if (isShow)
      {
        raceToggleTrans.DOAnchorPosY(raceTogglePost.y + offsetY, time);
        contentTrans.DOAnchorPosY(contentPos.y - offsetY, time);

        // canvasGroup.Show is called only after the fade has completed.
        canvasGroup.DOFade(1, time).OnComplete(() => { canvasGroup.Show(); });
      }
      else
      {
        raceToggleTrans.DOAnchorPosY(raceTogglePost.y - offsetY, time);
        contentTrans.DOAnchorPosY(contentPos.y + offsetY, time);

        canvasGroup.DOFade(0, time).OnComplete(() => { canvasGroup.Show(false); });
      }
    }
  }
}
