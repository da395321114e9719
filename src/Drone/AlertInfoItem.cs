/*
 * Holds the text label that an alert view fills in for one alert type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class AlertInfoItem : MonoBehaviour
    {
        public Text label;
    }
}
