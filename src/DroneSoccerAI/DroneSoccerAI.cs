/*
 * Shared enums for teams, roles, match phases, difficulty, round results and lineup sizes, plus
 * the interface player controller components implement to receive a collision response and reset
 * contact.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    public enum DroneSoccerTeam { Blue, Red }
    public enum DroneSoccerRole
    {
        Strike,
        Center,
        Defender,
        /// <summary>
        /// These aliases share values with the three base roles, so Keeper equals Defender, and any
        /// check for Center also matches Guide and Libero.
        /// </summary>
        Striker = Strike,
        Guide = Center,
        Libero = Center,
        Sweeper = Defender,
        Keeper = Defender,
        Goalie = Defender
    }
    public enum DroneSoccerMatchPhase { Disabled, Preparing, Playing, GoalConfirmed, DefenseTimeout, Resetting }
    public enum DroneSoccerDifficulty { Easy, Normal, Hard }
    public enum DroneSoccerRoundResult { None, Goal, DefenseStop }

    public enum DroneSoccerLineupMode
    {
        /// <summary>
        /// Each value equals the per-side count in its name.
        /// </summary>
        OneVsOne = 1,
        ThreeVsThree = 3,
        FiveVsFive = 5
    }

    /// <summary>Adapter for player controller components.</summary>
    public interface IDroneSoccerPlayerContact
    {
        void Configure(DroneSoccerCollisionResponse response);
        void ResetContact();
    }
}
