/*
 * Main menu screen. At start it records the active scene name, shows the user name, and
 * initializes every sub-view. It then restores the sub-view last chosen via GameManager and slides
 * the side menu in. Selecting a menu button marks that button and shows only the matching
 * sub-view. The exit button opens a confirm toast whose confirm action calls GameManager.OnExit.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
  public class MainView : UIView
  {
    public RectTransform leftMenu;
    public CanvasGroup   canvasGroup;
    public Button        infoBtn;
    public Text          infoBtnLabel;
    public Text          versionLabel;
    public List<UIView>  subViews;

    public List<CustomButton> menuBtns;

    public CustomButton exitBtn;

    [Header("Toast")]
    public ToastView toastView;

    protected override void Start()
    {
      base.Start();

      IsShow = false;

      GameManager.Instance.mainSceneName = SceneManager.GetActiveScene().name;
      string username;
      // Online mode reads the logged-in user's name; offline mode falls back to the cached last
      // username.
      if (GameManager.Instance.useNetwork)
      {
        username = Singleton<UserCenter>.Instance.UserInfo.name;
      }
      else
      {
        username = CacheManager.GetLastUsername();
      }

      infoBtnLabel.text = username;

      if (!GameManager.Instance.useNetwork)
      {
        // Only offline mode reaches this line, so SetActive receives false and the fifth menu
        // button is hidden.
        menuBtns[4].gameObject.SetActive(GameManager.Instance.useNetwork);
      }

      versionLabel.text = "v " + Application.version;

      menuBtns.ForEach(v => { v.onClick1 += OnMenuClick; });
      // Sub-views are initialized before ShowSubView runs, so each one has run Init before its
      // Show is first called.
      subViews.ForEach(v => { v.Init(); });

      // subViewIndex is kept on GameManager, so loading this scene again reopens the sub-view that
      // was last selected.
      ShowSubView(GameManager.Instance.subViewIndex);

      exitBtn.onClick += OnExit;

      Show();
    }


    public override void Show(bool isShow = true, UnityAction finished = null)
    {
      if (IsShow == isShow)
      {
        return;
      }

      IsShow = isShow;

      // On show the info button moves left 400 and the menu moves right 400 over 0.3 seconds;
      // hiding reverses both moves.
      float offsetX = 400;
      float time    = 0.3f;

      Vector2 leftMenuPos = leftMenu.anchoredPosition;

      RectTransform infoBtnTrans = infoBtn.transform as RectTransform;
      Vector2       infoBtnPos   = infoBtnTrans.anchoredPosition;

      if (isShow)
      {
        infoBtnTrans.DOAnchorPosX(infoBtnPos.x - offsetX, time);
        leftMenu.DOAnchorPosX(leftMenuPos.x + offsetX, time);

        canvasGroup.DOFade(1, 0.3f);
      }
      else
      {
        infoBtnTrans.DOAnchorPosX(infoBtnPos.x + offsetX, time);
        leftMenu.DOAnchorPosX(leftMenuPos.x - offsetX, time);
        canvasGroup.DOFade(0, 0.3f);
      }
    }

    void OnExit()
    {
      toastView.Show(OnConfirm);
    }


    void OnConfirm()
    {
      GameManager.OnExit();
    }


    void OnMenuClick(CustomButton button)
    {
      // The button's own index field, not its position in the list, picks the sub-view.
      ShowSubView(button.index);
    }


    /// <summary>
    /// Buttons with Lock status keep that status; every other button becomes Selected only at the
    /// given index. Sub-views are shown or hidden by their list position, so their order must match
    /// the button indices.
    /// </summary>
    void ShowSubView(int index)
    {
      GameManager.Instance.subViewIndex = index;

      for (int i = 0; i < menuBtns.Count; i++)
      {
        CustomButton.Status status = (index == i ? CustomButton.Status.Selected : CustomButton.Status.Normal);

        CustomButton button = menuBtns[i];
        if (button.status != CustomButton.Status.Lock)
        {
          button.SetStatus(status);
        }
      }


      for (int i = 0; i < subViews.Count; i++)
      {
        subViews[i].Show(i == index);
      }
    }
  }
}
