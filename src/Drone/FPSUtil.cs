/*
 * Shows the frame rate in a UI Text about once per second. It counts frames until at least one
 * second of frame time has gone by, then divides. Example: 55 frames in 1.01 s gives 54.45,
 * displayed as 54.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class FPSUtil : MonoBehaviour
    {
        public Text label;

        private int _count;
        private float _deltaTime;
        private float _updateTime = 1f;

        private void Update()
        {
            _count++;
            _deltaTime += Time.deltaTime;
            if (_deltaTime >= _updateTime)
            {
                var fps = _count / _deltaTime;
                label.text = $"{Mathf.FloorToInt(fps)}";
                _count = 0;
                _deltaTime = 0;
            }
        }
    }
}
