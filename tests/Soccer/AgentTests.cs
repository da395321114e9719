/*
 * These tests check the soccer AI agents in the demo scene that SoccerTest builds, with one
 * strike, one center and one defender. They record the states each agent passes through and
 * compare them with the expected order. They also check where agents aim to be, using positions
 * derived from the goal transform and the config. Other tests pin a drone in place or give it a
 * goal outside the flight volume, to exercise recovery and the flight-volume limits. The last two
 * tests cover the collision response between drones and how a player's drone in a full match swaps
 * its physics settings while its contact component is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using DroneSoccerAI;
using UnityEngine;
using Xunit;

namespace Tests.Soccer
{
    public class AgentTests : SoccerTest
    {
        /// <summary>Runs frames until the condition holds, noting each state the agent enters.</summary>
        private static List<DroneSoccerAgentStateId> Watch(DroneSoccerAgent agent, System.Func<bool> until, float limit)
        {
            var states = new List<DroneSoccerAgentStateId> { agent.State };
            Stubs.Player.RunUntil(() =>
            {
                // A state is recorded only when it differs from the last one recorded, so a run of
                // frames in the same state adds one entry; the starting state is always the first
                // entry.
                if (states.Last() != agent.State) states.Add(agent.State);
                return until();
            }, limit);
            return states;
        }

        [Fact]
        public void TheStrikeApproachesAlignsAndDashesThroughTheGoalThenReturnsToTheFront()
        {
            var d = Demo();
            var states = Watch(d.Strike, () => d.Match.AttackScore > 0, 12f);
            Assert.Equal(1, d.Match.AttackScore);
            // Recover can appear between any two steps, so it is filtered out. Only the first
            // eight remaining states are compared, since later states depend on how long the run
            // continues.
            Assert.Equal(new[]
            {
                DroneSoccerAgentStateId.Disabled, DroneSoccerAgentStateId.Ready, DroneSoccerAgentStateId.ChooseLane,
                DroneSoccerAgentStateId.ApproachGoal, DroneSoccerAgentStateId.AlignWithRing, DroneSoccerAgentStateId.DashThrough,
                DroneSoccerAgentStateId.ClearRing, DroneSoccerAgentStateId.ReturnHome,
            }, states.Where(s => s != DroneSoccerAgentStateId.Recover).Take(8));
            Assert.Equal("Goal scored; reset to attack front", d.Strike.LastTransitionReason);
            // Scoring is closed as soon as the goal counts; the test then waits for the strike to
            // get back and for scoring to reopen.
            Assert.False(d.Match.CanScore); // closed until the strike is back at the attack front

            Assert.True(Stubs.Player.RunUntil(() => d.Match.CanScore, 10f));
            Assert.Equal(DroneSoccerMatchPhase.Playing, d.Match.Phase);
            Assert.True(d.Strike.IsAttackFrontReady);
            // The attack front lies in front of the goal, at the approach distance plus the retry
            // retreat distance; for example, 3 + 1 would place it 4 units back along -forward.
            var front = d.Goal.position - d.Goal.forward * (d.Config.approachDistance + d.Config.strikeRetryRetreatDistance);
            // The strike is accepted within 2.5 times the arrival radius, because it has not
            // necessarily settled exactly on the point.
            Assert.InRange(Vector3.Distance(d.Strike.transform.position, front), 0f, d.Config.arrivalRadius * 2.5f);
            NoExceptions();
        }

        [Fact]
        public void TheCenterChargesTheDefenderAndScreensTheLane()
        {
            var d = Demo();
            var states = Watch(d.Center, () => d.Center.State == DroneSoccerAgentStateId.ScreenGoalLane, 10f);
            Assert.Equal(DroneSoccerAgentStateId.ScreenGoalLane, d.Center.State);
            Assert.Equal(new[]
            {
                DroneSoccerAgentStateId.AcquireDefender, DroneSoccerAgentStateId.InterceptDefender,
                DroneSoccerAgentStateId.Dislodge, DroneSoccerAgentStateId.ScreenGoalLane,
            }, states.Skip(states.Count - 4));
            Assert.Equal(1, d.Center.DefenderContactCount);
            Assert.Equal("Defender contact confirmed", d.Center.LastTransitionReason);
            NoExceptions();
        }

        [Fact]
        public void TheDefenderGuardsTheRingAndBlocksTheStrikesLane()
        {
            var d = Demo(x =>
            {
                x.Config.difficulty = DroneSoccerDifficulty.Normal;
                // A kinematic, human-controlled strike moves only when the test sets its position,
                // and the center's navigation is switched off so it cannot push the defender.
                x.Strike.GetComponent<Rigidbody>().isKinematic = true;
                x.Strike.SetHumanControlled(true);
                x.Center.Navigation.enabled = false;
            });
            var body = d.Strike.GetComponent<Rigidbody>();
            // Body and transform are both set so the physics position and the transform agree in
            // the same frame.
            body.position = d.Strike.transform.position = new Vector3(0, 2, -6); // 13 from the goal
            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Playing, 2f));
            Stubs.Player.Run(2f);
            // The guard point lies on the goal's axis, guardDistance back along -forward.
            var guard = d.Goal.position - d.Goal.forward * d.Config.guardDistance;
            Assert.Equal(DroneSoccerAgentStateId.GuardRing, d.Defender.State);
            Assert.InRange(Vector3.Distance(d.Defender.transform.position, guard), 0f, 0.4f);

            body.position = d.Strike.transform.position = new Vector3(1.5f, 2.5f, 2); // within the threat distance, off centre
            Stubs.Player.Run(1.5f);
            Assert.Equal(DroneSoccerAgentStateId.BlockLane, d.Defender.State);
            var offset = d.Defender.NavigationTarget - guard;
            // A zero projection on the goal's forward axis means the block target is at the same
            // depth as the guard point.
            Assert.Equal(0f, Vector3.Dot(offset, d.Goal.forward), 2); // at guard depth
            // The target is exactly one effective scoring radius from the guard point, on the
            // ring's edge.
            Assert.InRange(offset.magnitude, d.Config.EffectiveScoringRadius - 0.01f, d.Config.EffectiveScoringRadius + 0.01f); // inside the ring, toward the strike
            // The strike sits at positive x and y relative to the goal line, so the offset toward
            // it is positive on both axes.
            Assert.True(offset.x > 0 && offset.y > 0);
            Assert.InRange(Vector3.Distance(d.Defender.transform.position, d.Defender.NavigationTarget), 0f, 0.4f);

            body.position = d.Strike.transform.position = new Vector3(0, 2, -3); // beyond 1.25 × the threat distance
            Stubs.Player.Run(0.5f);
            Assert.Equal(DroneSoccerAgentStateId.GuardRing, d.Defender.State);
            // Moving the strike back past the wider release distance returns the defender to
            // GuardRing with this reason.
            Assert.Equal("Threat cleared", d.Defender.LastTransitionReason);
            NoExceptions();
        }

        [Fact]
        public void DronesStayInsideTheFlightVolumeApartAndAStuckOneIsRecovered()
        {
            // A prepare phase of 100 seconds keeps the round from starting. With the strike and
            // center agents disabled, only their navigation moves them.
            var d = Demo(x => x.Config.prepareDuration = 100f);
            Stubs.Player.Step();
            d.Strike.enabled = d.Center.enabled = false; // their navigation alone flies them
            var outside = new Vector3(10, 8, 0);
            d.Strike.Navigation.SetGoal(DroneNavigationGoal.At(outside));
            d.Center.Navigation.SetGoal(DroneNavigationGoal.At(outside));
            Stubs.Player.Run(5f);
            var bounds = d.Volume.WorldBounds;
            Assert.All(new[] { d.Strike, d.Center }, a => Assert.True(bounds.Contains(a.transform.position), a.transform.position.ToString()));
            // The goal outside the volume is clamped to (3.8, 4.8, 0), and both drones head for
            // that same point.
            Assert.Equal(new Vector3(3.8f, 4.8f, 0), d.Strike.Navigation.FinalTarget);
            Assert.True(Vector3.Distance(d.Strike.transform.position, d.Center.transform.position) > 0.7f, "kept apart");
            // Both drones must end near the shared target yet more than 0.7 apart, so separation
            // holds them off each other around it.
            Assert.InRange(Vector3.Distance((d.Strike.transform.position + d.Center.transform.position) / 2, d.Strike.Navigation.FinalTarget), 0f, 0.8f);

            // The defender is caught away from home: it tries recovery waypoints, then is put home safely.
            var body = d.Defender.GetComponent<Rigidbody>();
            body.position = d.Defender.transform.position = new Vector3(3, 4, -2);
            // Freezing position stops the body from moving at all, so every navigation attempt
            // stalls and recovery escalates until its limit.
            body.constraints = RigidbodyConstraints.FreezePosition;
            var states = new List<string>();
            Assert.True(Stubs.Player.RunUntil(() =>
            {
                // Each distinct transition reason is recorded once per change, so the checks below
                // can find stalled and timed-out reasons that were replaced before the limit was
                // reached.
                if (states.Count == 0 || states.Last() != d.Defender.LastTransitionReason) states.Add(d.Defender.LastTransitionReason);
                return d.Defender.LastTransitionReason.StartsWith("Recovery limit reached");
            }, 20f));
            Assert.Contains("Navigation progress stalled", states);
            Assert.Contains("Recovery waypoint timed out", states);
            // Reaching the recovery limit places the defender exactly at its spawn point and
            // resets the recovery attempt count to zero.
            Assert.Equal(d.Defender.SpawnPoint.position, d.Defender.transform.position);
            Assert.Equal(0, d.Defender.Navigation.RecoveryAttempts);
            Assert.True(d.Defender.StrategyAttempt >= 3);
            NoExceptions();
        }

        [Fact]
        public void AnImpactBetweenDronesBrieflySlowsSteering()
        {
            var d = Demo(x => x.Config.prepareDuration = 100f);
            Stubs.Player.Run(1f);
            var response = d.Center.GetComponent<DroneSoccerCollisionResponse>();
            Assert.False(response.IsRecovering);
            // When there is no recent impact, the requested acceleration passes through unchanged.
            Assert.Equal(12f, response.LimitSteeringAcceleration(12f));
            var body = d.Center.GetComponent<Rigidbody>();
            // The center starts 0.8 behind the defender on z and moves toward it at 4 per second,
            // so they collide within half a second.
            body.position = d.Center.transform.position = d.Defender.transform.position - new Vector3(0, 0, 0.8f);
            body.velocity = new Vector3(0, 0, 4f);
            Assert.True(Stubs.Player.RunUntil(() => response.IsRecovering, 0.5f));
            // While recovering, any larger request is cut to collisionRecoveryAcceleration.
            Assert.Equal(d.Config.collisionRecoveryAcceleration, response.LimitSteeringAcceleration(12f));
            // Both drones in the contact start recovering, not just the one that moved.
            Assert.True(d.Defender.GetComponent<DroneSoccerCollisionResponse>().IsRecovering);
            Stubs.Player.Run(d.Config.collisionRecoveryDuration + 0.05f);
            Assert.False(response.IsRecovering);
            // Once recovery ends, the body keeps collisionMass from the config.
            Assert.Equal(d.Config.collisionMass, body.mass);
            NoExceptions();
        }

        [Fact]
        public void ThePlayersDroneTakesOverItsOwnContactsInAMatch()
        {
            // Build creates the full versus scene with the setup UI; clicking start-match spawns
            // the player's drone and its match components.
            var s = Build();
            Stubs.Player.Step();
            Assert.True(Click(s, "start-match"));
            var player = s.Versus.PlayerAgent;
            var flight = player.GetComponent<LeafDronePhysics.YeDronePhysics>();
            var original = s.PlayerPrefab.GetComponent<LeafDronePhysics.YeDronePhysics>().physicsConfig;
            var contact = player.GetComponent<Drone.DroneSoccerPlayerContact>();
            var body = player.GetComponent<Rigidbody>();
            Stubs.Player.Step();
            Assert.NotNull(contact);
            // While the contact component is enabled, the flight physics' minimum collision speed
            // is infinite and its mass and drag come from the soccer config.
            Assert.Equal(float.PositiveInfinity, flight.CollisionMinSpeed);
            Assert.Equal(s.Config.collisionMass, flight.physicsConfig.mass);
            Assert.Equal(s.Config.collisionDrag, body.drag);
            // The mass changed on this instance's physicsConfig only; the prefab's profile keeps
            // its own value.
            Assert.NotEqual(s.Config.collisionMass, original.mass); // the shared profile is left alone

            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(0, 1, 0.5f);
            // The wall is a 4 by 4 box at z 0.5, and the drone starts 1.5 units behind it.
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);
            body.position = player.transform.position = new Vector3(0, 1, -1);
            Assert.True(Stubs.Player.RunUntil(() =>
            {
                // The drone is pushed at 8 toward the wall on every frame until the flight physics
                // registers the hit.
                if (!flight.IsCollision) body.velocity = new Vector3(0, 0, 8);
                return flight.IsCollision;
            }, 1f));
            var response = player.GetComponent<DroneSoccerCollisionResponse>();
            Assert.False(response.IsRecovering); // a wall is not another drone
            // The flight collision state clears after ResetCollisionDuration.
            Stubs.Player.Run(flight.ResetCollisionDuration + 0.1f);
            Assert.False(flight.IsCollision);

            var other = s.Versus.BlueDefenders[0];
            body.position = player.transform.position = other.transform.position - new Vector3(0, 0, 0.7f);
            Assert.True(Stubs.Player.RunUntil(() =>
            {
                // Velocity is re-aimed at the defender on every frame, so the two drones touch
                // within half a second.
                body.velocity = (other.transform.position - player.transform.position).normalized * 4f;
                return response.IsRecovering;
            }, 0.5f));
            Assert.False(flight.IsCollision); // drone-to-drone contacts stay with the match's response

            contact.enabled = false;
            // Disabling the contact component restores a minimum collision speed of 5 and the
            // profile's original mass.
            Assert.Equal(5f, flight.CollisionMinSpeed);
            Assert.Equal(original.mass, flight.physicsConfig.mass);
            NoExceptions();
        }
    }
}
