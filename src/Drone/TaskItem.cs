/*
 * Colours a task row's background by completion and lets callers restyle its label, skipping the
 * label calls when no Text is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class TaskItem : MonoBehaviour
    {
        public Image bgImage;
        public Text label;
        public Color unfinishedcolor;
        public Color finishedColor;

        /// <summary>
        /// Write-only: setting true applies finishedColor, and false applies unfinishedcolor.
        /// </summary>
        public bool IsFinished
        {
            set
            {
                bgImage.color = value ? finishedColor : unfinishedcolor;
            }
        }
        
        public void SetTextSize(int size)
        {
            if (label != null)
            {
                label.fontSize = size;
            }
        }

        public void SetTextColor(Color color)
        {
            if (label != null)
            {
                label.color = color;
            }
        }
    }
}
