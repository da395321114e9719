/*
 * Draws a debug view of a drone soccer match: an on-screen text panel and scene gizmos around the
 * attack goal. OnGUI and OnDrawGizmos both read from the serialized match controller and return
 * early when it is unassigned or when their toggle is off. The panel shows the round, phase, timer
 * and scores, plus one line per agent. The gizmos mark the goal radius and the approach and clear
 * points along the goal anchor's forward axis. They also outline the flight volume and the guard
 * zone, and draw each agent's line to its navigation target.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    public sealed class DroneSoccerDebugView : MonoBehaviour
    {
        [SerializeField] private DroneSoccerMatchController match;
        [SerializeField] private bool showOverlay = true;
        [SerializeField] private bool showGizmos = true;

        private void OnGUI()
        {
            if (!showOverlay || match == null) return;
            // The area is fixed at 360 by 170 pixels from the top-left corner, so all labels below
            // must fit inside it.
            GUILayout.BeginArea(new Rect(12f, 12f, 360f, 170f), GUI.skin.box);
            GUILayout.Label($"Drone Soccer AI Demo  |  Round {match.RoundNumber}");
            GUILayout.Label($"Phase: {match.Phase}  Time: {match.RoundTimeRemaining:0.0}s");
            GUILayout.Label($"Result: {match.LastResult}  Attack {match.AttackScore}  DefenseStop {match.DefenseStops}");
            GUILayout.Label($"CanScore: {match.CanScore}");
            DrawAgent(match.Strike);
            DrawAgent(match.Center);
            DrawAgent(match.Defender);
            GUILayout.EndArea();
        }

        private static void DrawAgent(DroneSoccerAgent agent)
        {
            if (agent == null) return;
            // This only reports whether a navigation component is present; the text is fixed
            // rather than read from that component.
            string navigation = agent.Navigation != null ? "Rigidbody steering" : "Unavailable";
            GUILayout.Label($"{agent.Role}: {agent.State} Retry {agent.StrategyAttempt} [{navigation}] -> {agent.NavigationTarget:F1}");
        }

        private void OnDrawGizmos()
        {
            // The anchor and config are both dereferenced below, so if either is missing, every
            // gizmo is skipped, including the agent goals.
            if (!showGizmos || match == null || match.AttackGoalAnchor == null || match.Config == null) return;
            var anchor = match.AttackGoalAnchor;
            var config = match.Config;
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(anchor.position, config.goalRadius);
            Gizmos.DrawLine(anchor.position, anchor.position + anchor.forward * 2f);
            Gizmos.color = Color.yellow;
            // Yellow marks the approach point behind the goal and cyan marks the clear point in
            // front. For example, an approachDistance of 3 places the yellow sphere 3 units
            // against anchor.forward.
            Gizmos.DrawWireSphere(anchor.position - anchor.forward * config.approachDistance, 0.2f);
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(anchor.position + anchor.forward * config.clearDistance, 0.2f);
            var volume = match.FlightVolume;
            if (volume != null)
            {
                // Only Size.x and Size.y are drawn, in the anchor's right/up plane, centred on the
                // volume's position.
                DrawPlane(volume.transform.position, anchor, volume.Size, new Color(0.1f, 0.8f, 1f, 0.75f));
                // The guard square's side is twice goalRadius, and it is placed at the volume's
                // guard point using a quarter of the boundary buffer.
                DrawPlane(volume.GetGuardPoint(anchor, config.guardDistance, config.boundaryBuffer * 0.25f),
                    anchor, new Vector3(config.goalRadius * 2f, config.goalRadius * 2f, 0f), Color.blue);
            }
            DrawAgentGoal(match.Strike, Color.red);
            DrawAgentGoal(match.Center, new Color(1f, 0.5f, 0f));
            DrawAgentGoal(match.Defender, Color.blue);
        }

        private static void DrawAgentGoal(DroneSoccerAgent agent, Color color)
        {
            if (agent == null) return;
            Gizmos.color = color;
            var nav = agent.Navigation;
            Gizmos.DrawLine(agent.transform.position, agent.NavigationTarget);
            Gizmos.DrawWireSphere(agent.NavigationTarget, 0.12f);
        }

        /// <summary>
        /// The rectangle lies in the plane spanned by anchor.right and anchor.up, and size.z is
        /// never used. The four lines trace the corners in order, so the outline closes on itself.
        /// </summary>
        private static void DrawPlane(Vector3 center, Transform anchor, Vector3 size, Color color)
        {
            var right = anchor.right * size.x * 0.5f;
            var up = anchor.up * size.y * 0.5f;
            Gizmos.color = color;
            Gizmos.DrawLine(center - right - up, center + right - up);
            Gizmos.DrawLine(center + right - up, center + right + up);
            Gizmos.DrawLine(center + right + up, center - right + up);
            Gizmos.DrawLine(center - right + up, center - right - up);
        }
    }
}
