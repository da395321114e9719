/*
 * Builds the soccer and demo scenes in code for tests. Serialized fields are set by name through
 * the set delegate that the base test class supplies. SoccerTest seeds Unity's Random in its
 * constructor. Its helpers build either scene, fly a drone along a line while physics runs, or
 * click a named setup button. Both scene classes create objects under inactive roots and wire
 * every reference before activating them, so components wake with their fields already in place.
 * DemoScene lets a caller's callback change the scene while its root is still inactive.
 */
using Drone;
using DroneSoccerAI;
using LeafDronePhysics;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Soccer
{
    /// <summary>Builds the soccer scene; also clears the game's static flight events.</summary>
    public abstract class SoccerTest : Tests.Flight.FlightTest
    {
        /// <summary>
        /// Seeds Unity's Random with 7 for every test instance, so random draws come out the same
        /// on each run.
        /// </summary>
        protected SoccerTest() => Random.InitState(7);

        /// <summary>
        /// withSetup false gives a scene whose versus controller starts itself and whose Setup is
        /// null, so Click and the setup queries cannot be used with it.
        /// </summary>
        internal SoccerScene Build(bool withSetup = true) => new SoccerScene(withSetup, Set, name => Ui(name));

        /// <summary>
        /// beforeStart runs while the demo root is still inactive; see the end of the DemoScene
        /// constructor.
        /// </summary>
        internal DemoScene Demo(System.Action<DemoScene> beforeStart = null) => new DemoScene(Set, beforeStart);

        /// <summary>Moves a drone in steps along a straight line (its body with it), letting physics steps see each point.</summary>
        internal static void Fly(DroneSoccerAgent drone, Vector3 from, Vector3 to, int steps = 12)
        {
            var body = drone.GetComponent<Rigidbody>();
            // Visits steps + 1 points, both ends included: with the default of 12 steps that is 13
            // points and 13 × 0.02 = 0.26 s of simulated time.
            for (int i = 0; i <= steps; i++)
            {
                // Body and transform are both moved so that the physics step and any transform
                // reader see the same point.
                body.position = drone.transform.position = Vector3.Lerp(from, to, (float)i / steps);
                // Velocity is cleared at each point so the body does not drift between points on
                // its own motion.
                body.velocity = Vector3.zero;
                Stubs.Player.Run(0.02f);
            }
        }

        /// <summary>
        /// Looks the button up by name under the setup root and returns the toolkit stub's result,
        /// which is false when the click is not taken, for example on a hidden screen; this needs a
        /// scene built with setup.
        /// </summary>
        internal static bool Click(SoccerScene s, string button) =>
            Stubs.Toolkit.Click(UnityEngine.UIElements.UQueryExtensions.Q<UnityEngine.UIElements.Button>(s.Setup.Document.rootVisualElement, button));
    }

    /// <summary>
    /// The soccer scene's objects as the scene holds them: a pitch 18 long on z (blue's goal at z -7 facing -z,
    /// red's at +7 facing +z) inside the flight volume, the versus controller with its config asset, both attack
    /// phases and goal sensors, the spawn points, the drone prefabs, the scoreboard and the setup screen. Roots are
    /// made inactive, their references set, then activated.
    /// </summary>
    internal sealed class SoccerScene
    {
        public readonly DroneSoccerAIConfig Config;
        public readonly DroneFlightVolume Volume;
        public readonly DroneSoccerVersusController Versus;
        public readonly DroneSoccerMatchController BlueAttack, RedAttack;
        public readonly DroneSoccerGoalSensor RedSensor, BlueSensor;
        public readonly Transform RedGoal, BlueGoal, TeamsRoot;
        public readonly GameObject StrikePrefab, CenterPrefab, DefenderPrefab, PlayerPrefab;
        public readonly GameObject ScoreboardRoot;
        public readonly DroneSoccerScoreboardUI Scoreboard;
        public readonly Text BlueScoreText, TimeText, RedScoreText;
        public readonly DroneSoccerMatchSetupUI Setup;

        /// <summary>
        /// Writes a value into the named member of the given object; every wiring step in the
        /// constructor goes through it.
        /// </summary>
        private readonly System.Action<object, string, object> Set;

        public SoccerScene(bool withSetup, System.Action<object, string, object> set, System.Func<string, GameObject> ui)
        {
            Set = set;
            // Takes a named UI object from the factory and parents it with worldPositionStays
            // false, so its local layout is kept under the new parent.
            GameObject UiObject(string name, Transform parent)
            {
                var go = ui(name);
                go.transform.SetParent(parent, false);
                return go;
            }
            // Created in memory rather than loaded, so its field defaults are the choices the
            // setup screen shows before anything has been saved.
            Config = ScriptableObject.CreateInstance<DroneSoccerAIConfig>();
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0, -0.5f, 0);
            // The box is centred at y -0.5 and is 1 high, so its top face is at y 0, the ground
            // level that the player reset in VersusTests lands on.
            ground.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
            new GameObject("DeviceInput").AddComponent<DeviceInputController>();

            var pitch = new GameObject("Pitch");
            // The pitch stays inactive until all of its children are wired, so none of them wake
            // with empty references.
            pitch.SetActive(false);
            Volume = Child<DroneFlightVolume>(pitch, "FlightVolume", new Vector3(0, 2.5f, 0));
            // Centred at y 2.5 with size 8 × 5 × 18, the volume spans x -4 to 4, y 0 to 5 and z -9
            // to 9, so both goals at z ±7 lie inside it.
            Set(Volume, "size", new Vector3(8, 5, 18));
            RedGoal = Child<Transform>(pitch, "RedGoal", new Vector3(0, 2f, 7));
            BlueGoal = Child<Transform>(pitch, "BlueGoal", new Vector3(0, 2f, -7));
            // A 180° turn about y makes blue's goal face -z; red's keeps the identity rotation and
            // faces +z.
            BlueGoal.rotation = Quaternion.Euler(0, 180, 0);
            // Each goal sensor sits at its goal's position.
            RedSensor = Child<DroneSoccerGoalSensor>(pitch, "RedGoalSensor", RedGoal.position);
            BlueSensor = Child<DroneSoccerGoalSensor>(pitch, "BlueGoalSensor", BlueGoal.position);
            BlueAttack = Child<DroneSoccerMatchController>(pitch, "BlueAttack", Vector3.zero);
            RedAttack = Child<DroneSoccerMatchController>(pitch, "RedAttack", Vector3.zero);
            // With autoStart off, the attack phases start only when the versus controller starts
            // them.
            Set(BlueAttack, "autoStart", false);
            Set(RedAttack, "autoStart", false);
            TeamsRoot = Child<Transform>(pitch, "Teams", Vector3.zero);

            StrikePrefab = AiPrefab("Strike");
            CenterPrefab = AiPrefab("Center");
            DefenderPrefab = AiPrefab("Defender");
            PlayerPrefab = Stubs.Assets.NewPrefab("PlayerDrone");
            // Unlike the AI prefabs, the player prefab's Rigidbody keeps gravity and uses a flat
            // box collider, with input and flight physics components instead of navigation.
            PlayerPrefab.AddComponent<Rigidbody>();
            PlayerPrefab.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.1f, 0.3f);
            PlayerPrefab.AddComponent<YeInputModule>();
            PlayerPrefab.AddComponent<YeDronePhysics>();
            PlayerPrefab.AddComponent<DroneInputController>();
            PlayerPrefab.AddComponent<DroneSoccerAgent>();

            Versus = Child<DroneSoccerVersusController>(pitch, "Versus", Vector3.zero);
            Set(Versus, "config", Config);
            Set(Versus, "flightVolume", Volume);
            Set(Versus, "blueAttackMatch", BlueAttack);
            Set(Versus, "redAttackMatch", RedAttack);
            Set(Versus, "redGoalSensor", RedSensor);
            Set(Versus, "blueGoalSensor", BlueSensor);
            Set(Versus, "redGoalAnchor", RedGoal);
            Set(Versus, "blueGoalAnchor", BlueGoal);
            Set(Versus, "dynamicallyGenerateTeams", true);
            Set(Versus, "teamsRoot", TeamsRoot);
            Set(Versus, "strikePrefab", StrikePrefab);
            Set(Versus, "centerPrefab", CenterPrefab);
            Set(Versus, "defenderPrefab", DefenderPrefab);
            Set(Versus, "playerPrefab", PlayerPrefab);
            // With a setup screen the match waits for the start button; without one it starts on
            // its own.
            Set(Versus, "autoStart", !withSetup);
            // Blue spawns sit at negative z and red spawns mirror them in x and z; the player's
            // reset point in VersusTests, (0, 0.35, -2), lies below BlueStrikeSpawn.
            Set(Versus, "blueStrikeSpawn", Child<Transform>(pitch, "BlueStrikeSpawn", new Vector3(0, 2f, -2)));
            Set(Versus, "blueCenterSpawn", Child<Transform>(pitch, "BlueCenterSpawn", new Vector3(-2, 2f, -3)));
            Set(Versus, "blueCenterSpawn2", Child<Transform>(pitch, "BlueCenterSpawn2", new Vector3(2, 2f, -3)));
            Set(Versus, "blueDefenderSpawn", Child<Transform>(pitch, "BlueDefenderSpawn", new Vector3(-1, 2f, -5.5f)));
            Set(Versus, "blueDefenderSpawn2", Child<Transform>(pitch, "BlueDefenderSpawn2", new Vector3(1, 2f, -5.5f)));
            Set(Versus, "redStrikeSpawn", Child<Transform>(pitch, "RedStrikeSpawn", new Vector3(0, 2f, 2)));
            Set(Versus, "redCenterSpawn", Child<Transform>(pitch, "RedCenterSpawn", new Vector3(2, 2f, 3)));
            Set(Versus, "redCenterSpawn2", Child<Transform>(pitch, "RedCenterSpawn2", new Vector3(-2, 2f, 3)));
            Set(Versus, "redDefenderSpawn", Child<Transform>(pitch, "RedDefenderSpawn", new Vector3(1, 2f, 5.5f)));
            Set(Versus, "redDefenderSpawn2", Child<Transform>(pitch, "RedDefenderSpawn2", new Vector3(-1, 2f, 5.5f)));

            // The scoreboard root is built as a canvas with a CanvasGroup and starts inactive;
            // none of the code here activates it.
            ScoreboardRoot = new GameObject("Scoreboard", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
            ScoreboardRoot.SetActive(false);
            var panel = UiObject("Panel", ScoreboardRoot.transform);
            panel.AddComponent<Image>();
            Scoreboard = panel.AddComponent<DroneSoccerScoreboardUI>();
            BlueScoreText = UiObject("BlueScore", panel.transform).AddComponent<Text>();
            TimeText = UiObject("Time", panel.transform).AddComponent<Text>();
            RedScoreText = UiObject("RedScore", panel.transform).AddComponent<Text>();
            // The scoreboard reads the score and the clock from the versus controller and writes
            // them into the three Text fields.
            Set(Scoreboard, "match", Versus);
            Set(Scoreboard, "blueScoreText", BlueScoreText);
            Set(Scoreboard, "remainingSecondsText", TimeText);
            Set(Scoreboard, "redScoreText", RedScoreText);

            // With setup, the pitch is activated before the setup object, so the versus controller
            // and its parts are awake before the setup UI enables.
            if (withSetup)
            {
                var setupGo = new GameObject("MatchSetup");
                setupGo.SetActive(false);
                Setup = setupGo.AddComponent<DroneSoccerMatchSetupUI>();
                Set(Setup, "match", Versus);
                Set(Setup, "scoreboardRoot", ScoreboardRoot);
                pitch.SetActive(true);
                setupGo.SetActive(true);
            }
            else
            {
                // Without setup only the pitch is activated; the scoreboard root stays inactive.
                pitch.SetActive(true);
            }
        }

        /// <summary>
        /// Every GameObject already has a Transform, so that case returns it instead of adding one.
        /// The world position is set after parenting, so the given position is where the child ends
        /// up.
        /// </summary>
        private static T Child<T>(GameObject parent, string name, Vector3 position) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.position = position;
            return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        /// <summary>An AI drone prefab: a body flown by its navigation (no gravity), a round collider, the agent.</summary>
        private static GameObject AiPrefab(string name)
        {
            // The child names Back, Back/ribbon and Shell are the paths VersusTests looks up to
            // check team tint and the ribbon.
            var go = Stubs.Assets.NewPrefab(name);
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().radius = 0.25f;
            go.AddComponent<DroneNavigationAgent>();
            go.AddComponent<DroneSoccerAgent>();
            var back = new GameObject("Back");
            back.transform.SetParent(go.transform, false);
            back.AddComponent<MeshRenderer>();
            var ribbon = new GameObject("ribbon");
            ribbon.transform.SetParent(back.transform, false);
            var shell = new GameObject("Shell");
            shell.transform.SetParent(go.transform, false);
            shell.AddComponent<MeshRenderer>();
            return go;
        }
    }
}

namespace Tests.Soccer
{
    /// <summary>
    /// The standalone attack demo as its scene holds it: one attack phase on the red goal (z 7, facing +z) with a
    /// scene-placed strike, center and defender, the goal sensor, the flight volume and the debug overlay; the
    /// phase starts itself (autoStart).
    /// </summary>
    internal sealed class DemoScene
    {
        /// <summary>
        /// The demo's root; it stays inactive until the constructor's last step.
        /// </summary>
        public readonly GameObject Root;
        public readonly DroneSoccerAIConfig Config;
        public readonly DroneFlightVolume Volume;
        public readonly DroneSoccerMatchController Match;
        public readonly DroneSoccerGoalSensor Sensor;
        public readonly Transform Goal;
        public readonly DroneSoccerAgent Strike, Center, Defender;
        public readonly DroneSoccerDebugView Debug;

        public DemoScene(System.Action<object, string, object> set, System.Action<DemoScene> beforeStart = null)
        {
            Config = ScriptableObject.CreateInstance<DroneSoccerAIConfig>();
            // The five-vs-five lineup mode is set on the config before any component can read it.
            Config.lineupMode = DroneSoccerLineupMode.FiveVsFive;
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0, -0.5f, 0);
            ground.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
            Root = new GameObject("Demo");
            Root.SetActive(false);
            Volume = Add<DroneFlightVolume>("FlightVolume", new Vector3(0, 2.5f, 0));
            set(Volume, "size", new Vector3(8, 5, 18));
            // The goal keeps the identity rotation, so it faces +z; the defender's home at z 5.4
            // is 1.6 in front of it.
            Goal = Add<Transform>("Goal", new Vector3(0, 2f, 7));
            Sensor = Add<DroneSoccerGoalSensor>("GoalSensor", Goal.position);
            Strike = Drone(set, "Strike", DroneSoccerRole.Strike, new Vector3(0, 2f, 1));
            Center = Drone(set, "Center", DroneSoccerRole.Center, new Vector3(-2, 2f, 2));
            Defender = Drone(set, "Defender", DroneSoccerRole.Defender, new Vector3(0, 2f, 5.4f));
            // The match gets the config, volume, sensor, goal anchor and the three drones; the
            // debug view then points at this match.
            Match = Add<DroneSoccerMatchController>("Match", Vector3.zero);
            set(Match, "config", Config);
            set(Match, "flightVolume", Volume);
            set(Match, "goalSensor", Sensor);
            set(Match, "attackGoalAnchor", Goal);
            set(Match, "strike", Strike);
            set(Match, "center", Center);
            set(Match, "defender", Defender);
            Debug = Add<DroneSoccerDebugView>("DebugView", Vector3.zero);
            set(Debug, "match", Match);
            // Runs before activation, so any change the callback makes is in place when the
            // components first wake.
            beforeStart?.Invoke(this);
            Root.SetActive(true);
        }

        /// <summary>
        /// Returns a new array on each call, always in strike, center, defender order.
        /// </summary>
        public DroneSoccerAgent[] Agents => new[] { Strike, Center, Defender };

        /// <summary>
        /// Same as SoccerScene's Child, but it parents under this demo's root.
        /// </summary>
        private T Add<T>(string name, Vector3 position) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(Root.transform, false);
            go.transform.position = position;
            return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        /// <summary>A drone at its home point (blue attacking, the defender red): body (no gravity), round collider, navigation and agent.</summary>
        private DroneSoccerAgent Drone(System.Action<object, string, object> set, string name, DroneSoccerRole role, Vector3 home)
        {
            // The home point is a separate object from the drone, so the spawnPoint stays fixed
            // while the drone moves.
            var spawn = Add<Transform>(name + "Home", home);
            var agent = Add<DroneSoccerAgent>(name, home);
            agent.gameObject.AddComponent<Rigidbody>().useGravity = false;
            agent.gameObject.AddComponent<SphereCollider>().radius = 0.25f;
            // Only the defender is put on red; the strike and center are blue.
            var nav = agent.gameObject.AddComponent<DroneNavigationAgent>();
            set(agent, "role", role);
            set(agent, "team", role == DroneSoccerRole.Defender ? DroneSoccerTeam.Red : DroneSoccerTeam.Blue);
            set(agent, "spawnPoint", spawn);
            set(agent, "navigation", nav);
            return agent;
        }
    }
}
