/*
 * Shows one subject's score rounded to a whole number, plus its optional maximum and average
 * errors rounded to one decimal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class ScoreItemUI : MonoBehaviour
    {
        public Text scoreText;
        public Text maxErrorText;
        public Text avgErrorText;

        public void SetData(float score, float? maxError, float? avgError)
        {
            scoreText.text = score.ToString("F0");
            // A null error is shown as "/".
            maxErrorText.text = maxError.HasValue ? maxError.Value.ToString("F1") : "/";
            avgErrorText.text = avgError.HasValue ? avgError.Value.ToString("F1") : "/";
        }
    }
}
