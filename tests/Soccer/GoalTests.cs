/*
 * A human-controlled, kinematic strike is moved along straight segments with Fly to check when a
 * goal counts. It checks passes outside the scoring radius, passes in the wrong direction, a
 * crossing that has not yet gone past the confirmation distance, a repeated traversal, and a
 * crossing after the match has ended. Only a forward crossing inside the radius that goes past the
 * confirmation depth adds to AttackScore, and it counts once per traversal.
 */
using DroneSoccerAI;
using UnityEngine;
using Xunit;

namespace Tests.Soccer
{
    public class GoalTests : SoccerTest
    {
        [Fact]
        public void AStrikeScoresOnceCrossingIntoTheGoalInsideTheRadiusPastTheConfirmation()
        {
            var d = Demo(x =>
            {
                x.Strike.GetComponent<Rigidbody>().isKinematic = true;
                x.Strike.SetHumanControlled(true);
            });
            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Playing, 2f));
            // The goal's plane is z 7 (facing +z), the scoring radius 0.6 and the confirmation distance 0.35.
            var s = d.Strike;
            Fly(s, new Vector3(0, 2, 1), new Vector3(1f, 2, 4));
            // x 1 lies beyond the 0.6 scoring radius, so crossing the plane here does not count.
            Fly(s, new Vector3(1f, 2, 4), new Vector3(1f, 2, 8)); // outside the radius
            Assert.Equal(0, d.Match.AttackScore);
            Fly(s, new Vector3(1f, 2, 8), new Vector3(0, 2, 8));
            Fly(s, new Vector3(0, 2, 8), new Vector3(0, 2, 4)); // backwards through the ring
            Assert.Equal(0, d.Match.AttackScore);

            // z 7.2 is only 0.2 past the plane, short of the 0.35 confirmation distance, so even
            // half a second there does not score.
            Fly(s, new Vector3(0, 2, 4), new Vector3(0.4f, 2.3f, 7.2f)); // across, not yet confirmed
            Stubs.Player.Run(0.5f);
            Assert.Equal(0, d.Match.AttackScore);
            // z 7.5 is 0.5 past the plane, beyond 0.35, so the goal is confirmed.
            Fly(s, new Vector3(0.4f, 2.3f, 7.2f), new Vector3(0.4f, 2.3f, 7.5f));
            Assert.Equal(1, d.Match.AttackScore);
            Assert.Equal(DroneSoccerRoundResult.Goal, d.Match.LastResult);
            Fly(s, new Vector3(0.4f, 2.3f, 7.5f), new Vector3(0.4f, 2.3f, 8.5f));
            Stubs.Player.Run(0.5f);
            Assert.Equal(1, d.Match.AttackScore); // once per traversal
            Assert.True(d.Match.CanScore); // a human strike plays on at once

            // Going back to z 6.5 in front of the plane re-arms the goal, so the next forward
            // crossing scores again.
            Fly(s, new Vector3(0.4f, 2.3f, 8.5f), new Vector3(0, 2, 6.5f)); // back onto the field
            Fly(s, new Vector3(0, 2, 6.5f), new Vector3(0, 2, 8));
            Assert.Equal(2, d.Match.AttackScore);

            // After EndMatch, even a valid crossing leaves the score unchanged.
            d.Match.EndMatch();
            Fly(s, new Vector3(0, 2, 8), new Vector3(0, 2, 5));
            Fly(s, new Vector3(0, 2, 5), new Vector3(0, 2, 8));
            Assert.Equal(2, d.Match.AttackScore);
            NoExceptions();
        }
    }
}
