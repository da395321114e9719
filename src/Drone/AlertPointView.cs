/*
 * A UI view that adds only a text label field to UIView.
 */
using DG.Tweening;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Drone
{
    public class AlertPointView : UIView
    {
        public Text label;
    }
}
