/*
 * Equipment showcase panel. Each time it is shown, it requests showcase data for the current
 * language and rebuilds a grid of item widgets from the reply. Each widget's button opens the
 * shared detail view for its own entry. The panel slides its content and fades its canvas group on
 * show and on hide.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
  public class EquipShowcaseView : UIView
  {
    public Image bgImage;

    public LoadingView loadingView;

    [Header("Group")]
    public RectTransform contentTrans;

    public CanvasGroup canvasGroup;
    public Sprite      bgSprite;

    public List<GameObject> drones;


    [Header("Equip")]
    public WebEquipmentShowcaseData webEquipmentShowcaseData;
    public Transform                equipUiParent;
    public EquipGridItemUI          equipUiPrefab;
    /// <summary>
    /// Tracks the spawned widgets so the next rebuild can destroy them.
    /// </summary>
    public List<EquipGridItemUI>    equipUiItemList = new List<EquipGridItemUI>();

    public EquipDetailView equipDetailView;


    public override void Init()
    {
      base.Init();

      IsShow = false;
    }


    public void UpdateEquipUi()
    {
      foreach (EquipGridItemUI item in equipUiItemList)
      {
        // Destroy takes effect at the end of the frame, so the old widgets may still sit under the
        // parent while the new ones are added.
        Destroy(item.gameObject);
      }

      equipUiItemList.Clear();

      foreach (WebEquipmentPreviewData data in webEquipmentShowcaseData.list)
      {
        EquipGridItemUI itemUi = Instantiate(equipUiPrefab, equipUiParent);
        itemUi.gameObject.SetActive(true);
        itemUi.Init(data);
        // Each lambda captures its own iteration's data, because C# gives foreach variables a
        // fresh copy per iteration, so every button opens its own entry.
        itemUi.openBtn.onClick.AddListener(() =>
        {
          equipDetailView.ChangeEquipShowcaseData(data);
          equipDetailView.Show();
        });

        equipUiItemList.Add(itemUi);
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


    public override void Show(bool isShow = true, UnityAction finished = null)
    {
      if (isShow)
      {
        ChangeBGImage();
      }

      if (IsShow == isShow)
      {
        return;
      }

      IsShow = isShow;

      float offsetY = 200;
      float time    = 0.3f;

      Vector2 contentPos = contentTrans.anchoredPosition;

      if (isShow)
      {
        // The language argument is the position of the current language in the localization list,
        // for example 1 when the second language is active; the request goes out on every show,
        // and the grid is rebuilt only when the reply arrives.
        EquipmentRequest.GetShowcaseData(I2.Loc.LocalizationManager.GetAllLanguages().IndexOf(I2.Loc.LocalizationManager.CurrentLanguage), data =>
        {
          webEquipmentShowcaseData = data.data;
          UpdateEquipUi();
        });

        contentTrans.DOAnchorPosY(contentPos.y - offsetY, time);

        canvasGroup.DOFade(1, time).OnComplete(() => { canvasGroup.Show(); });
      }
      else
      {
        contentTrans.DOAnchorPosY(contentPos.y + offsetY, time);

        canvasGroup.DOFade(0, time).OnComplete(() => { canvasGroup.Show(false); });
      }
    }
  }
}
