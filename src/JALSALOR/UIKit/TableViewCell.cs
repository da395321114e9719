/*
 * Controls a table cell's visibility through its CanvasGroup instead of activating or deactivating
 * the GameObject, so a hidden cell stays active but is fully transparent and takes no input or
 * raycasts. The cell also carries a string identifier and its section and row indices.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALSALOR.UIKit
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TableViewCell : MonoBehaviour
    {
        public string identifier = "";

        public int sectionIndex;
        public int cellIndex;

        private CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup
        {
            get
            {
                // The CanvasGroup is looked up once and cached; RequireComponent ensures one
                // exists on the object.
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
