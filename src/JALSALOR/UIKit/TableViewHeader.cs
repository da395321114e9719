/*
 * Shows and hides a table header through its CanvasGroup, in the same way as TableViewCell: alpha,
 * interactable and raycast blocking switch together. The GameObject stays active, so layout and
 * components keep running while it is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALSALOR.UIKit
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TableViewHeader : UIBehaviour
    {
        private CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }


        public void Show()
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        public void Hide()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }
}
