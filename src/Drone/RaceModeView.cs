/*
 * Container for the race sub-views. It initializes them at start. When shown, it shows the
 * sub-view at index 0 for users whose authType is admin, and the one at index 1 for everyone else.
 * Hiding is forwarded to every sub-view.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
  public class RaceModeView : UIView
  {
    public List<UIView> subViews;

    protected override void Start()
    {
      base.Start();

      subViews.ForEach(v => { v.Init(); });
    }

    public override void Show(bool isShow = true, UnityAction finished = null)
    {
      if (isShow)
      {
        if (Singleton<UserCenter>.Instance.UserInfo.authType == "admin")
        {
          subViews[0].Show();
        }
        else
        {
          subViews[1].Show();
        }
      }
      else
      {
        // There is no IsShow check here, so every hide call reaches each sub-view, and each
        // sub-view's own check ignores repeats.
        subViews.ForEach(v =>
        {
          v.Show(false);
        });
      }
    }
  }
}
