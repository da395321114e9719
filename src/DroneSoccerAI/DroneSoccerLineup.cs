/*
 * Describes which role slots each lineup mode fields for one team, and gives each slot a display
 * label. DroneSoccerPlayerSlot is a value that identifies a team, a role and an index within that
 * role. IsValidFor states which slots a mode admits, and GetPlayerSlots builds the concrete list
 * for a team. OneVsOne lists one strike and one defender, FiveVsFive lists one strike, two centers
 * and two defenders, and ThreeVsThree lists one strike and two defenders.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    [System.Serializable]
    public struct DroneSoccerPlayerSlot
    {
        public DroneSoccerTeam Team;
        public DroneSoccerRole Role;
        public int RoleIndex;

        public DroneSoccerPlayerSlot(
            DroneSoccerTeam team,
            DroneSoccerRole role,
            int roleIndex)
        {
            Team = team;
            Role = role;
            // Negative indices clamp to 0, so a slot built with index -2 matches index 0.
            RoleIndex = Mathf.Max(0, roleIndex);
        }

        public bool Matches(DroneSoccerTeam team, DroneSoccerRole role, int roleIndex)
        {
            return Team == team && Role == role && RoleIndex == roleIndex;
        }

        public bool IsValidFor(DroneSoccerLineupMode lineupMode)
        {
            // The constructor clamps, but the public field can be assigned directly, so negative
            // values are rejected here.
            if (RoleIndex < 0)
                return false;
            if (lineupMode == DroneSoccerLineupMode.OneVsOne)
                return RoleIndex == 0 && (Role == DroneSoccerRole.Strike
                    || Role == DroneSoccerRole.Defender);
            if (lineupMode == DroneSoccerLineupMode.ThreeVsThree)
                return (Role == DroneSoccerRole.Strike && RoleIndex == 0)
                    || (Role == DroneSoccerRole.Defender && RoleIndex <= 1);
            // For modes other than the two above, only one strike is allowed, and other roles take
            // index 0, plus index 1 in FiveVsFive. With FiveVsFive, Center 1 and Defender 1 pass
            // while Strike 1 fails.
            if (Role == DroneSoccerRole.Strike)
                return RoleIndex == 0;
            return RoleIndex == 0
                || (lineupMode == DroneSoccerLineupMode.FiveVsFive && RoleIndex == 1);
        }
    }

    /// <summary>
    /// Resolves equal-role lineups without mixing slots between team sides.
    /// </summary>
    public static class DroneSoccerLineupRules
    {
        public static DroneSoccerPlayerSlot[] GetPlayerSlots(
            DroneSoccerTeam team,
            DroneSoccerLineupMode lineupMode)
        {
            // Each call returns a new array, so callers can change it without affecting later
            // calls.
            switch (lineupMode)
            {
                case DroneSoccerLineupMode.OneVsOne:
                    return new[]
                    {
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Strike,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Defender,
                            0),
                    };
                case DroneSoccerLineupMode.FiveVsFive:
                    return new[]
                    {
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Strike,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Center,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Center,
                            1),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Defender,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Defender,
                            1),
                    };
                // ThreeVsThree, and any mode without its own case, gets the strike plus two
                // defenders list.
                default:
                    return new[]
                    {
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Strike,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Defender,
                            0),
                        new DroneSoccerPlayerSlot(
                            team,
                            DroneSoccerRole.Defender,
                            1),
                    };
            }
        }

        /// <summary>
        /// Defaults to ThreeVsThree, whose labels are the same as every other mode except OneVsOne.
        /// </summary>
        public static string GetPlayerSlotLabel(
            DroneSoccerPlayerSlot slot,
            DroneSoccerLineupMode lineupMode = DroneSoccerLineupMode.ThreeVsThree)
        {
            // In OneVsOne only the defender split matters, so Strike and every other non-defender
            // role share one label.
            if (lineupMode == DroneSoccerLineupMode.OneVsOne)
                return slot.Role == DroneSoccerRole.Defender ? "防守" : "进攻";
            if (slot.Role == DroneSoccerRole.Strike)
                return "前锋";
            // Center and Defender labels depend only on whether RoleIndex is 0; every nonzero
            // index shares the second label.
            if (slot.Role == DroneSoccerRole.Center)
                return slot.RoleIndex == 0 ? "引导员" : "自由人";
            if (slot.Role == DroneSoccerRole.Defender)
                return slot.RoleIndex == 0 ? "清道夫" : "守门员";
            // Fallback label for roles with no case above.
            return "未分配位置";
        }
    }
}
