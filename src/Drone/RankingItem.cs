/*
 * Holds the label and image parts of one ranking row; the class has no behaviour of its own, so
 * the code that spawns a row fills these fields.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.UIKit;

namespace Drone
{
  public class RankingItem : MonoBehaviour
  {
    public Text rankingLabel;
    public Text usernameLabel;
    public Text scoreLabel;
    public Text regionLabel;

    public Image bgImage;
    public Image showImage;
  }
}
