/*
 * Shows or hides a CanvasGroup in one call by setting alpha to 1 or 0 and turning interaction and
 * raycast blocking on or off together.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public static class CanvasGroupExtensions
    {
        public static void Show([NotNull] this CanvasGroup canvasGroup, bool isShow = true)
        {
            canvasGroup.alpha = isShow ? 1 : 0;
            canvasGroup.interactable = isShow;
            canvasGroup.blocksRaycasts = isShow;
        }
    }
}
