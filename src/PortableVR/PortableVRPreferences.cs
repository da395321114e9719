using UnityEngine;

namespace PortableVR
{
    /// <summary>
    /// The viewer's image adjustment and frame-rate choice, kept in PlayerPrefs. Changes wait in
    /// memory and are written at most once per SaveDelay, so dragging a slider does not write
    /// every frame; a forced save writes them at once.
    /// </summary>
    public static class PortableVRPreferences
    {
        private const string SpacingKey = "PortableVR.ImageSpacing";
        private const string HeightKey = "PortableVR.ImageHeight";
        private const string ScaleKey = "PortableVR.ImageScale";
        private const string ShowFrameRateKey = "PortableVR.ShowFrameRate";
        private const double SaveDelay = 1.0;

        // A pending null is a pending clear.
        private static Vector3? pendingAdjustment;
        private static bool? pendingShowFrameRate;
        private static bool adjustmentPending, frameRatePending;
        private static double pendingSince;

        public static Vector3 LoadImageAdjustment(Vector3 fallback)
        {
            if (adjustmentPending) return pendingAdjustment ?? fallback;
            if (!PlayerPrefs.HasKey(SpacingKey) || !PlayerPrefs.HasKey(HeightKey) || !PlayerPrefs.HasKey(ScaleKey)) return fallback;
            return new Vector3(PlayerPrefs.GetFloat(SpacingKey), PlayerPrefs.GetFloat(HeightKey), PlayerPrefs.GetFloat(ScaleKey));
        }

        public static void SaveImageAdjustment(Vector3 value) { MarkPending(); pendingAdjustment = value; adjustmentPending = true; }

        public static void ClearImageAdjustment() { MarkPending(); pendingAdjustment = null; adjustmentPending = true; }

        public static bool LoadShowFrameRate(bool fallback)
        {
            if (frameRatePending) return pendingShowFrameRate ?? fallback;
            return PlayerPrefs.HasKey(ShowFrameRateKey) ? PlayerPrefs.GetInt(ShowFrameRateKey) != 0 : fallback;
        }

        public static void SaveShowFrameRate(bool visible) { MarkPending(); pendingShowFrameRate = visible; frameRatePending = true; }

        public static void ClearShowFrameRate() { MarkPending(); pendingShowFrameRate = null; frameRatePending = true; }

        /// <summary>Writes the waiting changes once SaveDelay has passed since the first of them, or at once when forced.</summary>
        public static void SavePendingChanges(bool force = false)
        {
            if (!adjustmentPending && !frameRatePending) return;
            if (!force && Time.unscaledTimeAsDouble - pendingSince < SaveDelay) return;
            if (adjustmentPending)
            {
                if (pendingAdjustment.HasValue)
                {
                    PlayerPrefs.SetFloat(SpacingKey, pendingAdjustment.Value.x);
                    PlayerPrefs.SetFloat(HeightKey, pendingAdjustment.Value.y);
                    PlayerPrefs.SetFloat(ScaleKey, pendingAdjustment.Value.z);
                }
                else
                {
                    PlayerPrefs.DeleteKey(SpacingKey); PlayerPrefs.DeleteKey(HeightKey); PlayerPrefs.DeleteKey(ScaleKey);
                }
            }
            if (frameRatePending)
            {
                if (pendingShowFrameRate.HasValue) PlayerPrefs.SetInt(ShowFrameRateKey, pendingShowFrameRate.Value ? 1 : 0);
                else PlayerPrefs.DeleteKey(ShowFrameRateKey);
            }
            PlayerPrefs.Save();
            adjustmentPending = frameRatePending = false;
            pendingAdjustment = null; pendingShowFrameRate = null;
        }

        // The delay counts from the first change that is still waiting.
        private static void MarkPending()
        {
            if (!adjustmentPending && !frameRatePending) pendingSince = Time.unscaledTimeAsDouble;
        }
    }
}
