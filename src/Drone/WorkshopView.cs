/*
 * Empty UIView subclass that only inherits the base view's behavior.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using JALSALOR.ToolKit;
using I2.Loc;

namespace Drone
{
    public class WorkshopView : UIView
    {
    }
}
