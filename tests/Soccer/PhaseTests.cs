/*
 * These tests follow the match phases of the demo scene through full rounds. They record
 * PhaseChanged and RoundEnded events, read the overlay labels that the stubbed GUI draws, and
 * check agent states at each phase. One round ends in a goal and the next round starts only after
 * every drone is home. A second round runs out its time as a defence stop, and a reset that cannot
 * complete times out and teleports the drones home.
 */
using System.Collections.Generic;
using System.Linq;
using DroneSoccerAI;
using UnityEngine;
using Xunit;

namespace Tests.Soccer
{
    public class PhaseTests : SoccerTest
    {
        [Fact]
        public void TheDemoPlaysRoundsShownInItsOverlay()
        {
            var phases = new List<DroneSoccerMatchPhase>();
            var results = new List<DroneSoccerRoundResult>();
            var homeAtPreparing = new List<bool>();
            // d is declared first so the PhaseChanged handler can capture it; the handler reads it
            // only when a phase changes later, after Demo has returned.
            DemoScene d = null;
            d = Demo(x =>
            {
                x.Config.endRoundOnGoal = true;
                x.Match.PhaseChanged += p =>
                {
                    phases.Add(p);
                    // The first Preparing is skipped, so the list holds only the check made when
                    // the next round begins.
                    if (p == DroneSoccerMatchPhase.Preparing && phases.Count > 1) homeAtPreparing.Add(d.Agents.All(a => a.IsHomeStable));
                };
                x.Match.RoundEnded += results.Add;
            });
            Stubs.Player.Step();
            Assert.Equal(DroneSoccerMatchPhase.Preparing, d.Match.Phase);
            // The overlay draws its labels in a fixed order: the title and round, the phase, the
            // result and scores, CanScore, and then one line for each agent.
            Assert.Equal("Drone Soccer AI Demo  |  Round 0", Stubs.Gui.Labels[0]);
            Assert.StartsWith("Phase: Preparing", Stubs.Gui.Labels[1]);
            Assert.All(d.Agents, a => Assert.Equal(DroneSoccerAgentStateId.Ready, a.State));

            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Playing, 2f));
            Assert.Equal(1, d.Match.RoundNumber);
            Assert.True(d.Match.CanScore);
            // Just after play starts, between 24 and 25 seconds of the round remain.
            Assert.InRange(d.Match.RoundTimeRemaining, 24f, 25f);
            Stubs.Player.Step();
            Assert.Equal("Drone Soccer AI Demo  |  Round 1", Stubs.Gui.Labels[0]);
            Assert.Equal("CanScore: True", Stubs.Gui.Labels[3]);
            Assert.StartsWith("Strike: ApproachGoal Retry 0 [Rigidbody steering] -> ", Stubs.Gui.Labels[4]);
            Assert.StartsWith("Center: AcquireDefender", Stubs.Gui.Labels[5]);
            Assert.StartsWith("Defender: GuardRing", Stubs.Gui.Labels[6]);

            // With endRoundOnGoal set, a goal ends the round, and the match passes through
            // GoalConfirmed and Resetting before round 2 starts.
            Assert.True(Stubs.Player.RunUntil(() => d.Match.RoundNumber == 2 && d.Match.Phase == DroneSoccerMatchPhase.Playing, 20f));
            Assert.Equal(new[] { DroneSoccerRoundResult.Goal }, results);
            Assert.Equal(1, d.Match.AttackScore);
            Assert.Equal(new[]
            {
                DroneSoccerMatchPhase.Preparing, DroneSoccerMatchPhase.Playing, DroneSoccerMatchPhase.GoalConfirmed,
                DroneSoccerMatchPhase.Resetting, DroneSoccerMatchPhase.Preparing, DroneSoccerMatchPhase.Playing,
            }, phases);
            Assert.Equal(new[] { true }, homeAtPreparing); // the next round waited for every drone at home
            // LastResult goes back to None when the new round starts.
            Assert.Equal(DroneSoccerRoundResult.None, d.Match.LastResult);
            Stubs.Player.Step();
            Assert.Equal("Result: None  Attack 1  DefenseStop 0", Stubs.Gui.Labels[2]);

            d.Match.EndMatch();
            Assert.Equal(DroneSoccerMatchPhase.Disabled, d.Match.Phase);
            Assert.All(d.Agents, a => Assert.Equal(DroneSoccerAgentStateId.Disabled, a.State));
            Assert.Equal(1, d.Match.AttackScore); // the statistics stay
            // A disabled match stays disabled as time passes and does not start another round.
            Stubs.Player.Run(1f);
            Assert.Equal(DroneSoccerMatchPhase.Disabled, d.Match.Phase);
            NoExceptions();
        }

        [Fact]
        public void ADefenceTimeoutCountsAStopAndAResetThatTimesOutSendsTheDronesHome()
        {
            var results = new List<DroneSoccerRoundResult>();
            var d = Demo(x =>
            {
                // A one-second round makes the defence timeout come quickly, and a two-second
                // reset timeout bounds how long the held center can delay the next round.
                x.Config.roundDuration = 1f;
                x.Config.resetTimeout = 2f;
                x.Match.RoundEnded += results.Add;
            });
            Stubs.Player.Step();
            d.Strike.Navigation.enabled = false; // the strike stays at home: no goal
            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.DefenseTimeout, 3f));
            Assert.Equal(1, d.Match.DefenseStops);
            Assert.Equal(0, d.Match.AttackScore);
            Assert.False(d.Match.CanScore);
            Assert.Equal(new[] { DroneSoccerRoundResult.DefenseStop }, results);
            Assert.All(d.Agents, a => Assert.Equal(DroneSoccerAgentStateId.ReturnHome, a.State));

            // The center is held away from home: the reset waits, then times out and puts every drone home.
            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Resetting, 1f));
            d.Center.Navigation.enabled = false;
            var body = d.Center.GetComponent<Rigidbody>();
            body.velocity = Vector3.zero;
            body.position = d.Center.transform.position = new Vector3(3, 3, 0);
            // After 1.5 seconds, still short of the 2-second reset timeout, the match is still
            // waiting in Resetting.
            Stubs.Player.Run(1.5f);
            Assert.Equal(DroneSoccerMatchPhase.Resetting, d.Match.Phase);
            Assert.True(Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Preparing, 1f));
            // When the reset times out, the held center is put exactly at its spawn point.
            Assert.Equal(d.Center.SpawnPoint.position, d.Center.transform.position);
            Assert.Equal(DroneSoccerMatchPhase.Playing, RunToPlaying(d));
            Assert.Equal(2, d.Match.RoundNumber);
            NoExceptions();
        }

        /// <summary>
        /// The phase is returned rather than asserted here, so a failure shows which phase the
        /// match was stuck in.
        /// </summary>
        private static DroneSoccerMatchPhase RunToPlaying(DemoScene d)
        {
            Stubs.Player.RunUntil(() => d.Match.Phase == DroneSoccerMatchPhase.Playing, 2f);
            return d.Match.Phase;
        }
    }
}
