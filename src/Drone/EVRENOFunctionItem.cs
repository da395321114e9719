/*
 * Per-button data that EVRENOModeView.UpdateFunctionList reads to set the label, Pro icon, dimming
 * and clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class EVRENOFunctionItem : MonoBehaviour
    {
        public string nameKey;
        public CanvasGroup canvasGroup;
        public Button button;
        public bool isPro;
        public GameObject proIcon;
        public Text nameText;
    }
}
