/*
 * UI view that initializes its listed child views during its own Init and shows or hides itself by
 * fading a CanvasGroup over 0.3 seconds. Show ignores calls that match the current state. IsShow
 * changes at once, while the finished callback runs only after the fade ends.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using JALSALOR.UIKit;
using JALSALOR.Foundation;
using DG.Tweening;

public class ViewGroupInitializerUtil : UIView
{
    [SerializeField]
    private List<UIView> viewsToInitialize;

    [Header("动画设置")]
    [SerializeField] private CanvasGroup canvasGroup;

    public override void Init()
    {
        base.Init();

        // The view starts hidden, so the first Show(true) passes the same-state check.
        this.IsShow = false;

        foreach (var viewToInitialize in viewsToInitialize)
        {
            if (viewToInitialize != null)
            {
                // Null entries are skipped, so empty Inspector slots are allowed.
                viewToInitialize.Init();
            }
        }
    }

    public override void Show(bool isShow = true, UnityAction finished = null)
    {
        if (this.IsShow == isShow)
        {
            return;
        }

        float animationDuration = 0.3f;

        // State is set before the fade ends, so a reversed call during the fade is accepted and
        // starts a second tween.
        this.IsShow = isShow;

        if (isShow)
        {
            // SetUpdate(true) runs the tween on unscaled time, so the fade still completes while
            // Time.timeScale is zero.
            canvasGroup.DOFade(1f, animationDuration).SetUpdate(true).OnComplete(() => {
               canvasGroup.Show(true);
               finished?.Invoke();
            });

        }
        else
        {
            canvasGroup.DOFade(0f, animationDuration).SetUpdate(true).OnComplete(() => {
                canvasGroup.Show(false);
                finished?.Invoke();
            });
        }
    }
    public void Show(bool isShow)
    {
        Show(isShow, null);
    }
}
