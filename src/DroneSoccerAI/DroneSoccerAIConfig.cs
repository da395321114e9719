/*
 * Gathers every tunable for the drone-soccer AI into one Inspector-editable asset, resolves
 * difficulty-dependent multipliers, and stores a player's match choices between sessions.
 * Difficulty lookups go through GetDifficultyForTeam, which pins the player's own team to Normal,
 * and then through GetDifficultyValue, which picks one of three per-difficulty fields.
 * DroneSoccerMatchSettings is a plain record whose IsValid check gates both saving and loading.
 * DroneSoccerMatchSettingsStorage writes that record to PlayerPrefs as JSON, and on read it only
 * hands back a record that still passes IsValid.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    /// <summary>
    /// Shared, read-only-at-runtime tuning data for the AI: distances, speeds and timings, plus
    /// three parallel sets of easy, normal and hard multipliers that callers reach through the
    /// getters below.
    /// </summary>
    [CreateAssetMenu(menuName = "Drone Soccer/AI Config", fileName = "DroneSoccerAIConfig")]
    public sealed class DroneSoccerAIConfig : ScriptableObject
    {
        public DroneSoccerDifficulty difficulty;
        public DroneSoccerTeam playerTeam;

        public DroneSoccerRole playerRole;
        [Min(0f)]
        public int playerRoleIndex;
        public DroneSoccerLineupMode lineupMode = DroneSoccerLineupMode.ThreeVsThree;

        /// <summary>
        /// Each difficulty has a speed, acceleration and reaction-interval triple.
        /// GetAISpeedMultiplier, GetAIAccelerationMultiplier and GetAIReactionInterval pick one
        /// triple per team and clamp the result.
        /// </summary>
        [Min(0.1f)]
        public float easyAISpeedMultiplier = 0.6f;
        [Min(0.1f)]
        public float easyAIAccelerationMultiplier = 0.6f;
        [Min(0f)]
        public float easyAIReactionInterval = 0.45f;

        [Min(0.1f)]
        public float normalAISpeedMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalAIAccelerationMultiplier = 1.0f;
        [Min(0f)]
        public float normalAIReactionInterval = 0.18f;

        [Min(0.1f)]
        public float hardAISpeedMultiplier = 1.2f;
        [Min(0.1f)]
        public float hardAIAccelerationMultiplier = 1.4f;
        [Min(0f)]
        public float hardAIReactionInterval = 0.06f;

        /// <summary>
        /// Defender multipliers come in six kinds per difficulty. Guard depth is the only kind
        /// whose defaults shrink from easy (2.2) to hard (0.7); every other kind grows with
        /// difficulty.
        /// </summary>
        [Min(0.1f)]
        public float easyDefenderSpeedMultiplier = 0.7f;
        [Min(0.1f)]
        public float easyDefenderPredictionMultiplier = 0.35f;
        [Min(0.1f)]
        public float easyDefenderThreatRangeMultiplier = 0.4f;
        [Min(0.1f)]
        public float easyDefenderRecoverySpeedMultiplier = 0.65f;
        [Min(0.1f)]
        public float easyDefenderAccelerationMultiplier = 0.6f;
        [Min(0.1f)]
        public float easyDefenderGuardDepthMultiplier = 2.2f;

        [Min(0.1f)]
        public float normalDefenderSpeedMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalDefenderPredictionMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalDefenderThreatRangeMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalDefenderRecoverySpeedMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalDefenderAccelerationMultiplier = 1.0f;
        [Min(0.1f)]
        public float normalDefenderGuardDepthMultiplier = 1.0f;

        [Min(0.1f)]
        public float hardDefenderSpeedMultiplier = 1.25f;
        [Min(0.1f)]
        public float hardDefenderPredictionMultiplier = 1.5f;
        [Min(0.1f)]
        public float hardDefenderThreatRangeMultiplier = 1.3f;
        [Min(0.1f)]
        public float hardDefenderRecoverySpeedMultiplier = 1.5f;
        [Min(0.1f)]
        public float hardDefenderAccelerationMultiplier = 1.4f;
        [Min(0.1f)]
        public float hardDefenderGuardDepthMultiplier = 0.7f;

        [Min(0f)]
        public float prepareDuration = 1f;
        [Min(1f)]
        public float roundDuration = 25f;
        [Min(0f)]
        public float resultHoldDuration = 0.75f;
        public bool endRoundOnGoal;
        [Min(0.1f)]
        public float resetStableDuration = 0.5f;
        [Min(1f)]
        public float resetTimeout = 8f;
        [Min(0.1f)]
        public float resetSpeedMultiplier = 2f;
        /// <summary>
        /// goalRadius minus droneClearanceRadius caps the radius that EffectiveScoringRadius
        /// reports.
        /// </summary>
        [Min(0.1f)]
        public float goalRadius = 1.15f;
        [Min(0.1f)]
        public float scoringRadius = 0.6f;
        [Min(0f)]
        public float droneClearanceRadius = 0.2f;
        [Min(0.05f)]
        public float agentCollisionRadius = 0.35f;
        [Min(0.01f)]
        public float crossingConfirmationDistance = 0.35f;
        [Min(0.1f)]
        public float approachDistance = 2.4f;
        [Min(0.1f)]
        public float clearDistance = 1.7f;
        /// <summary>
        /// The Range attribute keeps the lane offset ratio at or below 0.9 when it is edited in the
        /// Inspector.
        /// </summary>
        [Range(0f, 0.9f)]
        public float laneOffsetRatio = 0.45f;
        [Min(0f)]
        public float homeBypassPadding = 0.15f;
        [Min(0.1f)]
        public float maxSpeed = 5.5f;
        [Min(0.01f)]
        public float groundSpawnClearance = 0.35f;
        [Min(0.1f)]
        public float dashSpeedMultiplier = 1.35f;
        [Min(0.1f)]
        public float maxAcceleration = 12f;
        [Min(1f)]
        public float rotationSpeed = 240f;
        [Min(0.01f)]
        public float arrivalRadius = 0.35f;
        [Min(0.01f)]
        public float boundaryBuffer = 0.8f;
        [Min(0.01f)]
        public float separationRadius = 1.1f;
        [Min(0f)]
        public float separationWeight = 2.5f;
        [Min(0.01f)]
        public float obstacleProbeRadius = 0.3f;
        [Min(0.1f)]
        public float obstacleProbeDistance = 1.5f;
        [Min(0f)]
        public float obstacleAvoidanceWeight = 3f;
        /// <summary>
        /// ~0 sets every bit, so by default the obstacle mask includes all layers.
        /// </summary>
        public LayerMask obstacleMask = ~0;
        [Min(0.01f)]
        public float collisionMass = 0.8f;
        [Min(0f)]
        public float collisionDrag = 0.7f;
        [Min(0f)]
        public float collisionRecoveryDuration = 0.35f;
        [Min(0f)]
        public float collisionRecoveryAcceleration = 2.5f;
        [Min(0.1f)]
        public float predictionTime = 1.2f;
        [Min(0.1f)]
        public float threatDistance = 7f;
        [Min(0.1f)]
        public float guardDistance = 1.6f;
        [Min(0.1f)]
        public float centerInterceptSpeedMultiplier = 1.85f;
        [Min(0.1f)]
        public float centerInterceptAccelerationMultiplier = 2f;
        [Min(0.1f)]
        public float centerContactDistance = 1.5f;
        [Min(0f)]
        public float strikePreAttackWanderRadius = 1.2f;
        [Min(0.1f)]
        public float strikePreAttackWanderInterval = 1.2f;
        [Min(0.1f)]
        public float strikePreAttackWanderSpeedMultiplier = 0.7f;
        [Min(0.1f)]
        public float strikeRetryRetreatDistance = 1.5f;
        [Min(0.1f)]
        public float centerDislodgeStartDistance = 1.5f;
        [Min(0.1f)]
        public float centerDislodgeSpeedMultiplier = 2f;
        [Min(0.1f)]
        public float centerDislodgeAccelerationMultiplier = 2.5f;
        [Min(0.1f)]
        public float centerPushThroughDistance = 1.4f;
        [Min(0.1f)]
        public float dislodgeDuration = 1.1f;
        [Min(0.1f)]
        public float screenDuration = 1.2f;
        [Min(0.1f)]
        public float stateTimeout = 5f;
        [Min(0.1f)]
        public float stuckCheckDuration = 1.5f;
        [Min(0f)]
        public float stuckDistance = 0.15f;
        [Min(1f)]
        public int maxRecoveryAttempts = 3;
        [Min(0.1f)]
        public float recoveryHeightOffset = 1f;
        /// <summary>
        /// Takes the smaller of the clearance-reduced goal radius and scoringRadius, each floored
        /// at 0.01. With the defaults, 1.15 - 0.2 = 0.95 and scoringRadius is 0.6, so the result is
        /// 0.6. A clearance of 1.2 would floor the first term at 0.01.
        /// </summary>
        public float EffectiveScoringRadius => Mathf.Min(
            Mathf.Max(0.01f, goalRadius - droneClearanceRadius),
            Mathf.Max(0.01f, scoringRadius));

        /// <summary>
        /// These six properties read the config-wide difficulty field directly and ignore teams.
        /// The GetDefender*(team) methods below can differ from them for the player's team.
        /// </summary>
        public float DefenderSpeedMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderSpeedMultiplier, normalDefenderSpeedMultiplier, hardDefenderSpeedMultiplier);

        public float DefenderPredictionMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderPredictionMultiplier, normalDefenderPredictionMultiplier, hardDefenderPredictionMultiplier);

        public float DefenderThreatRangeMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderThreatRangeMultiplier, normalDefenderThreatRangeMultiplier, hardDefenderThreatRangeMultiplier);

        public float DefenderRecoverySpeedMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderRecoverySpeedMultiplier, normalDefenderRecoverySpeedMultiplier, hardDefenderRecoverySpeedMultiplier);

        public float DefenderAccelerationMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderAccelerationMultiplier, normalDefenderAccelerationMultiplier, hardDefenderAccelerationMultiplier);

        public float DefenderGuardDepthMultiplier => GetDefenderDifficultyMultiplier(
            easyDefenderGuardDepthMultiplier, normalDefenderGuardDepthMultiplier, hardDefenderGuardDepthMultiplier);

        /// <summary>
        /// The player's team always resolves to Normal, and any other team gets the selected
        /// difficulty. With difficulty Hard, the player's team uses Normal values and the opponents
        /// use Hard values.
        /// </summary>
        public DroneSoccerDifficulty GetDifficultyForTeam(DroneSoccerTeam team)
        {
            return team == playerTeam ? DroneSoccerDifficulty.Normal : difficulty;
        }

        /// <summary>
        /// The Min attributes only restrict Inspector edits, so the result is clamped again here,
        /// to at least 0.1, in case a value is set from code.
        /// </summary>
        public float GetAISpeedMultiplier(DroneSoccerTeam team)
        {
            return Mathf.Max(0.1f, GetDifficultyValue(GetDifficultyForTeam(team),
                easyAISpeedMultiplier, normalAISpeedMultiplier, hardAISpeedMultiplier));
        }

        public float GetAIAccelerationMultiplier(DroneSoccerTeam team)
        {
            return Mathf.Max(0.1f, GetDifficultyValue(GetDifficultyForTeam(team),
                easyAIAccelerationMultiplier, normalAIAccelerationMultiplier, hardAIAccelerationMultiplier));
        }

        /// <summary>
        /// A reaction interval of 0 is allowed, so only negative values are raised.
        /// </summary>
        public float GetAIReactionInterval(DroneSoccerTeam team)
        {
            return Mathf.Max(0f, GetDifficultyValue(GetDifficultyForTeam(team),
                easyAIReactionInterval, normalAIReactionInterval, hardAIReactionInterval));
        }

        /// <summary>
        /// Unlike the AI getters above, the defender getters return the chosen field without
        /// clamping.
        /// </summary>
        public float GetDefenderSpeedMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderSpeedMultiplier, normalDefenderSpeedMultiplier, hardDefenderSpeedMultiplier);
        }

        public float GetDefenderPredictionMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderPredictionMultiplier, normalDefenderPredictionMultiplier, hardDefenderPredictionMultiplier);
        }

        public float GetDefenderThreatRangeMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderThreatRangeMultiplier, normalDefenderThreatRangeMultiplier, hardDefenderThreatRangeMultiplier);
        }

        public float GetDefenderRecoverySpeedMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderRecoverySpeedMultiplier, normalDefenderRecoverySpeedMultiplier, hardDefenderRecoverySpeedMultiplier);
        }

        public float GetDefenderAccelerationMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderAccelerationMultiplier, normalDefenderAccelerationMultiplier, hardDefenderAccelerationMultiplier);
        }

        public float GetDefenderGuardDepthMultiplier(DroneSoccerTeam team)
        {
            return GetDifficultyValue(GetDifficultyForTeam(team),
                easyDefenderGuardDepthMultiplier, normalDefenderGuardDepthMultiplier, hardDefenderGuardDepthMultiplier);
        }

        /// <summary>
        /// Backs the team-independent Defender* properties by passing the config's own difficulty
        /// field.
        /// </summary>
        private float GetDefenderDifficultyMultiplier(float easy, float normal, float hard)
        {
            return GetDifficultyValue(difficulty, easy, normal, hard);
        }

        /// <summary>
        /// The default branch covers Normal and also any integer that is not a defined difficulty,
        /// so an out-of-range cast falls back to the normal value.
        /// </summary>
        private static float GetDifficultyValue(
            DroneSoccerDifficulty selectedDifficulty,
            float easyMultiplier,
            float normalMultiplier,
            float hardMultiplier)
        {
            switch (selectedDifficulty)
            {
                case DroneSoccerDifficulty.Easy:
                    return easyMultiplier;
                case DroneSoccerDifficulty.Hard:
                    return hardMultiplier;
                default:
                    return normalMultiplier;
            }
        }
    }

    /// <summary>
    /// Serializable so JsonUtility can round-trip its public fields; TrySave and TryLoad use it as
    /// the persisted match setup.
    /// </summary>
    [System.Serializable]
    public sealed class DroneSoccerMatchSettings
    {
        /// <summary>
        /// IsValid rejects any version other than 1, so a record with a different version is
        /// treated as invalid when loaded.
        /// </summary>
        public int version = 1;
        public DroneSoccerDifficulty difficulty;
        public DroneSoccerLineupMode lineup;
        public int durationSeconds;
        public DroneSoccerTeam team;
        public DroneSoccerRole role;
        public int roleIndex;

        /// <summary>
        /// Enum.IsDefined catches integers in the JSON that map to no enum member, for example a
        /// role stored as 99. Duration must lie in 1..9999, so 0 and 10000 both fail.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return version == 1
                    && System.Enum.IsDefined(typeof(DroneSoccerDifficulty), difficulty)
                    && System.Enum.IsDefined(typeof(DroneSoccerLineupMode), lineup)
                    && System.Enum.IsDefined(typeof(DroneSoccerTeam), team)
                    && System.Enum.IsDefined(typeof(DroneSoccerRole), role)
                    && roleIndex >= 0
                    && durationSeconds >= 1
                    && durationSeconds <= 9999;
            }
        }
    }

    public static class DroneSoccerMatchSettingsStorage
    {
        /// <summary>
        /// PlayerPrefs key used when callers pass no key of their own.
        /// </summary>
        public const string DefaultKey = "DroneSoccerAI.MatchSetup.v1";

        /// <summary>
        /// Returns true with an empty error on success. On failure it returns false with a
        /// user-facing message, and an invalid record is never written.
        /// </summary>
        public static bool TrySave(
            DroneSoccerMatchSettings settings,
            out string error,
            string key = DefaultKey)
        {
            error = string.Empty;
            if (settings == null || !settings.IsValid)
            {
                error = "比赛配置无效，请检查后再保存";
                return false;
            }

            try
            {
                var json = JsonUtility.ToJson(settings);
                PlayerPrefs.SetString(key, json);
                // Save writes PlayerPrefs to storage immediately instead of waiting for
                // application exit. A storage failure surfaces as PlayerPrefsException, which is
                // turned into the retry message.
                PlayerPrefs.Save();
                return true;
            }
            catch (PlayerPrefsException)
            {
                error = "配置保存失败，请重试";
                return false;
            }
        }

        /// <summary>
        /// There are three outcomes. A missing key gives false with an empty error, so callers can
        /// tell "never saved" from "bad data". A valid record gives true. Unparsable or invalid
        /// data gives false with a message. The settings argument is null whenever the result is
        /// false.
        /// </summary>
        public static bool TryLoad(
            out DroneSoccerMatchSettings settings,
            out string error,
            string key = DefaultKey)
        {
            settings = null;
            error = string.Empty;
            if (!PlayerPrefs.HasKey(key))
            {
                return false;
            }

            try
            {
                // Parse errors throw ArgumentException and are caught below. A record that parses
                // but fails IsValid also falls through to the error path.
                var loaded = JsonUtility.FromJson<DroneSoccerMatchSettings>(PlayerPrefs.GetString(key));
                if (loaded != null && loaded.IsValid)
                {
                    settings = loaded;
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                // Treat malformed saved settings as absent so the UI can fall back to defaults.
            }

            // Reached both when parsing threw and when the loaded record was null or invalid. The
            // stored entry is left in place.
            error = "已保存的比赛配置无效，已使用默认设置";
            return false;
        }
    }
}
