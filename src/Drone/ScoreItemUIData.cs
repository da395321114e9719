/*
 * Holds one subject's score and optional errors for ScoreItemUI.SetData.
 */
namespace Drone
{
    [System.Serializable]
    public class ScoreItemUIData
    {
        public float score;
        public float? maxError;
        public float? avgError;
    }
}
