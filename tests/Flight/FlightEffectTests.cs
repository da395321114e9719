/*
 * Builds flight scenes by hand to check the effects around the drone. The first test hits a wall
 * and leaves a trigger zone, watching the lattice, the glitch intensity and the restart count. The
 * second compares two ACRO drones, one of which carries custom drag, sound and rotor animation.
 * The third exercises a driver animator, a chase camera, an inverted toggle and a keyboard test
 * controller. Objects whose components need fields before start-up are created inactive and
 * activated once those fields are filled.
 */
using Drone;
using FronkonGames.Glitches.Artifacts;
using LeafDronePhysics;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests.Flight
{
    public class FlightEffectTests : FlightTest
    {
        [Fact]
        public void AnImpactDentsTheLatticeAndLeavingTheZoneGlitchesThenRestarts()
        {
            // Counters for the restart, zone-exit and start-up events.
            int restarts = 0, exits = 0, starts = 0;
            GameManager.onRestart += () => restarts++;
            FlightScene.AttachPad();
            FlightScene.SaveBindings();
            FlightScene.DeviceInput();
            var zoneGo = new GameObject("FlightZone");
            // Stays inactive until the collider, glitch render data and handler are attached and
            // configured.
            zoneGo.SetActive(false);
            var zoneBox = zoneGo.AddComponent<BoxCollider>();
            zoneBox.isTrigger = true;
            zoneBox.size = new Vector3(20, 20, 20);
            var zone = zoneGo.AddComponent<DroneFlitches>();
            zone.yourRender = ScriptableObject.CreateInstance<Artifacts>();
            zone.rendererData = ScriptableObject.CreateInstance<UniversalRendererData>();
            zone.Speed = 5f;
            var handler = zoneGo.AddComponent<CollisionTriggerHandler>();
            handler.onStartEvent.AddListener(() => starts++);
            handler.onTriggerExitEvent.AddListener(() => exits++);
            zoneGo.SetActive(true);
            var wall = new GameObject("Wall");
            // The wall is centred at z 3 and is 0.5 thick, so its near face is at z 2.75 in front
            // of the drone at z 0.
            wall.transform.position = new Vector3(0, 2, 3);
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.5f);

            var drone = FlightScene.FpvDrone(new Vector3(0, 2, 0));
            var lattice = new GameObject("Lattice").AddComponent<Lattice.Lattice>();
            // Parented to the drone at set-up; the null-parent assert after two steps shows it is
            // detached during start-up.
            lattice.transform.SetParent(drone.transform, false);
            drone.AddComponent<DroneLatticeCollisionDeform>().lattice = lattice;
            drone.SetActive(true);
            var physics = drone.GetComponent<YeDronePhysics>();
            var body = drone.GetComponent<Rigidbody>();
            Stubs.Player.Step(2);
            Assert.Null(lattice.transform.parent);
            // The zone handler fires its start event exactly once.
            Assert.Equal(1, starts);

            // 8 units per second along +z, straight at the wall.
            body.velocity = new Vector3(0, 0, 8); // into the wall
            Assert.True(Stubs.Player.RunUntil(() => physics.IsCollision, 2f));
            Assert.InRange(lattice.transform.position.z, 3.1f, 3.4f); // half a unit into the wall at the contact
            Assert.True(Vector3.Angle(Vector3.back, lattice.transform.forward) < 1f);
            Assert.True(Stubs.Player.RunUntil(() => !physics.IsCollision, 1.5f)); // back in control after a second

            drone.transform.position = new Vector3(0, 2, -15); // out of the zone
            Stubs.Player.Run(0.3f);
            Assert.Equal(1, exits);
            // After 0.3 s outside, the glitch intensity is part-way up, between 0.3 and 0.95, and
            // the renderer data is invalidated.
            Assert.InRange(zone.yourRender.settings.intensity, 0.3f, 0.95f);
            Assert.True(zone.rendererData.isInvalidated);
            drone.transform.position = new Vector3(0, 2, 0); // back in time: no restart
            Stubs.Player.Step(2);
            Assert.Equal(0f, zone.yourRender.settings.intensity);
            // Two more seconds inside confirm that no restart is pending.
            Stubs.Player.Run(2f);
            Assert.Equal(0, restarts);

            // Left outside this time, a restart comes within 3 s and the glitch is cleared.
            drone.transform.position = new Vector3(0, 2, -15);
            Assert.True(Stubs.Player.RunUntil(() => restarts == 1, 3f));
            Assert.Equal(0f, zone.yourRender.settings.intensity);
            NoExceptions();
        }

        /// <summary>
        /// Spawns an FPV drone without input at the given x, 0.05 up, in ACRO mode, and returns it
        /// with its input module and physics.
        /// </summary>
        private static (GameObject go, YeInputModule input, YeDronePhysics physics) Drone(float x)
        {
            var go = FlightScene.FpvDrone(new Vector3(x, 0.05f, 0), withInput: false);
            go.GetComponent<YeDronePhysics>().flightConfig = YeDronePhysicsFlightConfiguration.ACRO;
            return (go, go.GetComponent<YeInputModule>(), go.GetComponent<YeDronePhysics>());
        }

        [Fact]
        public void SoundDragAndRotorsFollowTheFlight()
        {
            FlightScene.Ground();
            var (go, input, physics) = Drone(0);
            var source = go.AddComponent<AudioSource>();
            go.AddComponent<FPVDroneSound>();
            go.AddComponent<DroneCustomDrag>();
            var anim = go.AddComponent<YeDroneAnimation>();
            // Makes an empty child of the drone to serve as a rotor or propeller transform.
            Transform Rotor(string name)
            {
                var t = new GameObject(name).transform;
                t.SetParent(go.transform, false);
                return t;
            }
            anim.FrontLeft = Rotor("FL");
            anim.FrontRight = Rotor("FR");
            anim.RearLeft = Rotor("RL");
            anim.RearRight = Rotor("RR");
            var props = go.AddComponent<DronePropellerAnimation>();
            props.animations = new System.Collections.Generic.List<PropellerAnimation>
            {
                new PropellerAnimation { propellers = new System.Collections.Generic.List<Transform> { Rotor("Prop") }, axis = PropellerAnimation.Axis.Y, speed = 50 }
            };
            // The instrumented drone is activated only after all its parts are set.
            go.SetActive(true);
            var (plain, plainInput, plainPhysics) = Drone(2); // the same drone without the extra drag
            plain.SetActive(true);

            // After two steps the propeller has turned past 90 degrees while disarmed: 2 × 50 =
            // 100.
            Stubs.Player.Step(2);
            Assert.Equal(0f, source.volume); // disarmed: silent, rotors still
            Assert.Equal(Quaternion.identity, anim.FrontLeft.localRotation);
            Assert.True(Quaternion.Angle(Quaternion.identity, props.animations[0].propellers[0].localRotation) > 90f); // 50° a frame, always

            // Both drones are armed, with full throttle set directly on their input modules.
            physics.armed = plainPhysics.armed = true;
            input.rawLeftVertical = plainInput.rawLeftVertical = 1f;
            // After one second of climbing, the drag drone must be more than 0.3 below the plain
            // one.
            Stubs.Player.Run(1f);
            Assert.True(source.pitch > 5f, "pitch " + source.pitch);
            Assert.True(source.volume > 1f, "volume " + source.volume);
            Assert.True(go.transform.position.y < plain.transform.position.y - 0.3f, "the drag slows the climb");
            Assert.True(Quaternion.Angle(anim.FrontLeft.localRotation, Quaternion.Inverse(anim.FrontRight.localRotation)) < 0.1f); // pairs turn opposite ways
            Stubs.Player.Step(); // 3600°/s at full throttle: 60° a frame
            Assert.InRange(Quaternion.Angle(Quaternion.identity, anim.FrontLeft.localRotation), 59f, 61f);

            input.rawLeftVertical = -1f; // throttle cut: back to the idle pitch
            Stubs.Player.Run(1f);
            Assert.InRange(source.pitch, 0.55f, 0.7f);
            // Disarming silences the sound within one step.
            physics.armed = false;
            Stubs.Player.Step();
            Assert.Equal(0f, source.volume);
            NoExceptions();
        }

        [Fact]
        public void SmallFlightPartsDoTheirOneThing()
        {
            // The animator's Steer float is read through its private _floats dictionary.
            var driver = new GameObject("Driver");
            var animator = driver.AddComponent<Animator>();
            driver.AddComponent<DriverControllerScript>();
            var follower = new GameObject("ChaseCam");
            var chase = follower.AddComponent<YeCameraController>();
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0, 0, 10);
            // The chase camera's target is set by field name through the Set helper.
            Set(chase, "target", target);
            var toggleGo = new GameObject("Toggle");
            // Inactive while the inverted-event listeners are attached.
            toggleGo.SetActive(false);
            var toggle = toggleGo.AddComponent<UnityEngine.UI.Toggle>();
            var inverted = toggleGo.AddComponent<InvertedToggleEvent>();
            var invertedValues = new System.Collections.Generic.List<bool>();
            int correct = 0;
            inverted.onInvertedValueChanged.AddListener(invertedValues.Add);
            inverted.onCorrect.AddListener(() => correct++);
            toggleGo.SetActive(true);
            FlightScene.Ground();
            var arcade = FlightScene.ArcadeDrone(new Vector3(0, 2, 0), withInput: false);
            arcade.AddComponent<DroneTestInputController>();
            arcade.SetActive(true);
            // The motor is switched on directly, skipping the unlock gesture.
            arcade.GetComponent<DroneController>().IsMotorOn = true;
            Stubs.Player.Step(2);

            // An axis of -1 leaves Steer at 0; after the override is cleared and D is held, Steer
            // reads 1.
            Stubs.Devices.Axis("Horizontal", -1f);
            Stubs.Player.Step();
            Assert.Equal(0f, Get<System.Collections.Generic.Dictionary<string, float>>(animator, "_floats")["Steer"]);
            // Passing null removes the axis override, so the keyboard drives the axis again.
            Stubs.Devices.Axis("Horizontal", null);
            Stubs.Devices.Press(KeyCode.D); // the test controller strafes on the keyboard axis
            Stubs.Player.Run(1f);
            Assert.True(arcade.transform.position.x > 1f);
            Assert.Equal(1f, Get<System.Collections.Generic.Dictionary<string, float>>(animator, "_floats")["Steer"]);
            // The camera started 10 from the target and must now be between 2.5 and 9.9 away,
            // facing it within 0.1 degree.
            Assert.InRange(Vector3.Distance(follower.transform.position, target.position), 2.5f, 9.9f); // closing in
            Assert.True(Vector3.Angle(follower.transform.forward, target.position - follower.transform.position) < 0.1f);

            // Turning the toggle on reports the inverted value false and fires the correct event
            // once.
            toggle.isOn = true;
            Assert.Equal(new[] { false }, invertedValues);
            Assert.Equal(1, correct);
            NoExceptions();
        }
    }
}
