/*
 * Enumerates the agent's states: idle, return home and recovery states, attacking and defending
 * steps, and player control.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    public enum DroneSoccerAgentStateId
    {
        Disabled,
        Ready,
        ReturnHome,
        Recover,
        ChooseLane,
        ApproachGoal,
        AlignWithRing,
        DashThrough,
        ClearRing,
        AcquireDefender,
        InterceptDefender,
        Dislodge,
        ScreenGoalLane,
        GuardRing,
        PredictStrike,
        BlockLane,
        RecoverToRing,
        PlayerControlled
    }
}
