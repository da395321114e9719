/*
 * Pairs a handle label with a value label and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class RawInputItem : MonoBehaviour 
    {
        public UnityEngine.UI.Text handle;
        public UnityEngine.UI.Text value;
    }
}
