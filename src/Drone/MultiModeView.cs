/*
 * Empty view type that adds nothing to the UIView base.
 */
namespace Drone
{
  public class MultiModeView : JALSALOR.UIKit.UIView
  {
  }
}
