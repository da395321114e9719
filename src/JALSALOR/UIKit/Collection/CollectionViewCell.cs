/*
 * A recyclable view that CollectionView hides and shows through its required CanvasGroup. It
 * carries the pool identifier and the section and cell indices that the view writes when placing
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALSALOR.UIKit.Collection
{
  [RequireComponent( typeof(CanvasGroup) )]
  public class CollectionViewCell : UIBehaviour
  {
    #region 代理方法
    /// <summary>
    ///   显示cell
    /// </summary>
    internal void Show()
    {
      this.canvasGroup.alpha = 1;
      this.canvasGroup.interactable = true;
      this.canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    ///   隐藏Cell
    /// </summary>
    internal void Hide()
    {
      // Hiding keeps the GameObject active but makes it transparent and blocks all input to it.
      this.canvasGroup.alpha = 0;
      this.canvasGroup.interactable = false;
      this.canvasGroup.blocksRaycasts = false;
    }
    #endregion
    #region 成员变量
    /// <summary>
    /// 复用标记.
    /// </summary>
    internal string identifier = "";

    /// <summary>
    /// section索引.
    /// </summary>
    public int sectionIndex;
    /// <summary>
    /// cell索引.
    /// </summary>
    public int cellIndex;

    private CanvasGroup _canvasGroup;
    private CanvasGroup canvasGroup
    {
      get
      {
        if ( _canvasGroup == null )
        {
          _canvasGroup = this.GetComponent<CanvasGroup>();
        }
        return _canvasGroup;
      }
    }
    #endregion
  }
}
