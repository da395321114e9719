/*
 * Builds a tutorial scene in code, starts it, and then plays through it with sticks, keys and
 * scripted flights, checking the task list and view at each stage. Tutorial fills an inactive
 * "Tasks" object with one child per step through Step, adds an inactive TrainingController with
 * its prefabs, and then activates both. Reached is the checkpoint used after each step. It waits
 * for the TaskManager's index, checks the congratulation, sound, completed step, drone position
 * and description, and then resets alerts and sound for the next one. Alerts reach _alerts from
 * GameManager.onAlertInfo, which is hooked in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drone;
using LeafDronePhysics;
using Tests.Flight;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Sessions
{
    public class TutorialTests : SessionTest
    {
        /// <summary>
        /// Reached clears this list at each checkpoint, so a Contains check only sees alerts raised
        /// since the last step was passed.
        /// </summary>
        private readonly List<(string text, AlertInfoType type)> _alerts = new List<(string, AlertInfoType)>();
        /// <summary>
        /// Set by Tutorial; Step and Reached need Tutorial's setup to have created these first.
        /// </summary>
        private TaskManager _tasks;
        private GameObject _root;

        public TutorialTests()
        {
            Tests.Menu.Menu.Manager(false);
            // Hooked in the constructor so that alerts raised while Tutorial starts the scene are
            // recorded too.
            GameManager.onAlertInfo += (text, type) => _alerts.Add((text, type));
        }

        /// <summary>
        /// These properties re-read the current drone on every access, so they follow whichever
        /// drone the controller holds at that moment; View searches the scene each time, so tests
        /// keep it in a local.
        /// </summary>
        private Rigidbody Body => TrainingController.Instance.CurrentYeDrone.GetComponent<Rigidbody>();
        private YeInputModule Sticks => TrainingController.Instance.CurrentYeDrone.GetComponent<YeInputModule>();
        private TrainingView View => UnityEngine.Object.FindFirstObjectByType<TrainingView>();

        /// <summary>A step of the task list, titled, with its own start 1 m up and 10 m along x per step.</summary>
        private T Step<T>(string title, PassManager course = null) where T : SubTask
        {
            // childCount already includes this new step, so the first step's start gets x = 0, the
            // second x = 10 and the fourth x = 30.
            var go = Child(_root, title);
            var task = go.AddComponent<T>();
            Set(task, "title", title);
            // The tests expect this description on the view's label, for example "Lock?" for the
            // first step.
            Set(task, "description", title + "?");
            task.startTrans = Child(go, "Start", new Vector3(10 * (_root.transform.childCount - 1), 1, 0)).transform;
            // PassTask is not given its course here; the gate test assigns its public passManager
            // field after Step returns.
            if (course != null) Set(task, "passManager", course);
            return task;
        }

        /// <summary>The tutorial scene: ground, start marker, the task list built by steps, the controller (flying in angle mode) and its prefabs.</summary>
        private void Tutorial(Action steps, params string[] nextScenes)
        {
            FlightScene.Ground();
            Place("StartPosition", new Vector3(0, 1, -5), "StartPosition");
            _root = new GameObject("Tasks");
            // Unity wakes no components on an inactive object, so the TaskManager and every step
            // stay asleep until all steps and the controller exist.
            _root.SetActive(false);
            _tasks = _root.AddComponent<TaskManager>();
            _tasks.completedSource = _root.AddComponent<AudioSource>();
            // This is a 5-second mono clip at 44100 Hz that holds no samples; it gives the
            // completion sound something long enough to still be playing when Reached checks
            // isPlaying.
            _tasks.completedSource.clip = AudioClip.Create("done", 5 * 44100, 1, 44100, false);
            steps();
            var go = new GameObject("TrainingController");
            go.SetActive(false);
            var controller = go.AddComponent<TrainingController>();
            controller.fixedFlyMode = 0;
            controller.fpvDronePrefab = FpvPrefab();
            controller.cameraPrefab = CameraPrefab();
            controller.deviceInputPrefab = DeviceInputPrefab();
            // The scene names go to the UI prefab; the gate test passes "Tutorial2" and expects
            // the exit button to load it.
            controller.uiPrefab = TrainingUi(nextScenes);
            // The task list is activated before the controller, so it has woken before the
            // controller starts.
            _root.SetActive(true);
            go.SetActive(true);
            Stubs.Player.Step(3);
        }

        /// <summary>Runs until step index is current, then checks the congratulation, its sound, the list and the drone at the step's start.</summary>
        private void Reached(int index, Func<bool> more = null, float limit = 10f)
        {
            // more adds a caller condition to the index wait; limit is in seconds. The message is
            // 1-based, so a run stuck at CurrIndex 5 reports "stuck at step 6".
            Assert.True(Stubs.Player.RunUntil(() => _tasks.CurrIndex == index && (more == null || more()), limit), "stuck at step " + (_tasks.CurrIndex + 1));
            Assert.Contains(("恭喜你完成第几关", AlertInfoType.General), _alerts);
            Assert.True(_tasks.completedSource.isPlaying);
            // index - 1 is the step just finished, so Reached needs an index of 1 or more.
            Assert.True(_tasks.Tasks[index - 1].IsCompleted);
            // Passing a step moves the drone to the next step's start, which Step placed 10 m
            // further along x.
            Near(_tasks.Tasks[index].startTrans.position, Body.position);
            Assert.Equal(_tasks.Tasks[index].Description, View.descriptionLabel.text);
            _alerts.Clear();
            _tasks.completedSource.Stop();
        }

        /// <summary>
        /// Releases the stick to 0 afterwards, so one hold never runs into the next; the tests use
        /// 2.1 s where a step needs a 2 s hold.
        /// </summary>
        private void Hold(int control, float value, float seconds)
        {
            Stick(control, value);
            Stubs.Player.Run(seconds);
            Stick(control, 0);
        }

        /// <summary>
        /// True means that input is disabled. For example, Locked(false, true, true, true) holds
        /// only when thrust is the one usable stick.
        /// </summary>
        private bool Locked(bool thrust, bool yaw, bool pitch, bool roll) =>
            (Sticks.EnableThrust, Sticks.EnableYaw, Sticks.EnablePitch, Sticks.EnableRoll) == (!thrust, !yaw, !pitch, !roll);

        /// <summary>
        /// Goes through the ten lock, camera, lens, restart, drive and single-stick practice steps
        /// in order, with each one passed only on its own input.
        /// </summary>
        [Fact]
        public void TheStepsRunInOrderEachOnItsOwnConditionAndMoveTheDroneOn()
        {
            Tutorial(() =>
            {
                Step<LockAndUnlockTask>("Lock");
                Step<CameraModeTask>("Mode");
                Step<CameraViewTask>("View");
                Step<LensTask>("Lens");
                Step<RestartTask>("Restart");
                Step<DriveTask>("Drive");
                Step<ThrottlePracticeTask>("Throttle");
                Step<PitchPracticeTask>("Pitch");
                Step<YawPracticeTask>("Yaw");
                Step<RollPracticeTask>("Roll");
            });
            var view = View;
            var items = view.taskContainer.GetComponentsInChildren<TaskItem>();
            // Item labels are numbered from 1 and followed by the step title.
            Assert.Equal(new[] { "1.Lock", "2.Mode", "3.View" }, items.Take(3).Select(i => i.label.text));
            Assert.Equal(0, _tasks.CurrIndex);
            Assert.True(_tasks.CurrTask.IsOn);
            Assert.Equal("Lock?", view.descriptionLabel.text);
            Assert.False(view.finished.activeSelf);
            var physics = TrainingController.Instance.CurrentYeDrone;
            Assert.True(physics.armed);
            Assert.Equal(YeDronePhysicsFlightConfiguration.ANGLE, physics.flightConfig);

            Stick(Motor, -1); // the motor switch down locks the drone, back up unlocks it
            Reached(1);
            Assert.False(physics.armed);
            // Putting the motor switch back up re-arms the drone within two steps, and the
            // finished step turns to the pass colour.
            Stick(Motor, 0);
            Stubs.Player.Step(2);
            Assert.True(physics.armed);
            Assert.Equal(view.passColor, items[0].label.color);
            Assert.Equal(view.notPassColor, items[2].label.color);

            Stubs.Devices.Tap(KeyCode.E); // flight mode key
            Reached(2);

            var camera = TrainingController.Instance.DroneCamera;
            Stick(Reset, 1); // a restart in the chase view does not do
            Stubs.Player.Step(2);
            Assert.Equal(2, _tasks.CurrIndex);
            Assert.Equal(0f, view.hLine.canvasGroup.alpha); // the horizon shows in the first-person view only
            // Two taps of Q bring the camera to first person, and the horizon line then shows.
            Stubs.Devices.Tap(KeyCode.Q);
            Stubs.Devices.Tap(KeyCode.Q);
            Assert.Equal(DroneCameraMode.FirstPerson, camera.cameraMode);
            Assert.Equal(1f, view.hLine.canvasGroup.alpha);
            Stick(Reset, 0);
            Reached(3);

            Stubs.Devices.Press(KeyCode.DownArrow); // tilt the lens up to -20°
            // The tilt must reach -20° within 2 s of holding the arrow down.
            Reached(4, limit: 2f);
            Stubs.Devices.Release(KeyCode.DownArrow);
            Assert.Equal(-20f, camera.CmaOffset);

            Stubs.Devices.Tap(KeyCode.R);
            Reached(5);

            var start = Body.position;
            // A 29 m climb completes the drive step within 30 s; the "10 s" warning is raised
            // along the way.
            Assert.True(FlyTo(Body, start + Vector3.up * 29, () => _tasks.CurrIndex == 6, 30f));
            Assert.Contains(("10 s", AlertInfoType.Warning), _alerts);
            Reached(6);

            Assert.True(Locked(false, true, true, true));
            Assert.Equal(DroneCameraMode.FirstPerson, camera.cameraMode);
            // The upward hold comes first; a 1 s downward hold is too short, and only the later
            // 2.1 s one passes the step.
            Hold(Throttle, 1, 2.1f);
            Hold(Throttle, -1, 1f);
            Assert.Equal(6, _tasks.CurrIndex); // the down hold must last 2 s unbroken
            Hold(Throttle, -1, 2.1f);
            Reached(7);

            Assert.True(Locked(true, true, false, true));
            Hold(Pitch, -0.5f, 2.1f); // back before forward earns nothing
            Hold(Pitch, 0.5f, 2.1f);
            Hold(Pitch, -0.5f, 2.1f);
            Reached(8);

            Assert.True(Locked(true, false, true, true));
            // Yaw is passed by holding left and then right.
            Hold(Yaw, -0.5f, 2.1f);
            Hold(Yaw, 0.5f, 2.1f);
            Reached(9);

            Assert.True(Locked(true, true, true, false));
            for (int i = 0; i < 2; i++) // each hold the way the prompt on screen says
            {
                // One step lets the roll step raise its next prompt, and the last General alert
                // holds the direction to hold.
                Stubs.Player.Step();
                var prompt = _alerts.Last(a => a.type == AlertInfoType.General).text;
                Assert.Equal(i == 0 ? "操控横滚杆向右" : "操控横滚杆向左", prompt);
                Hold(Roll, prompt == "操控横滚杆向右" ? 0.5f : -0.5f, 2.1f);
            }
            Assert.True(_tasks.CurrTask.IsCompleted);
            Assert.Contains(("恭喜你已经完成全部教程", AlertInfoType.General), _alerts);
            // After the last step, all four sticks are locked and every item shows the pass
            // colour.
            Assert.True(Locked(true, true, true, true), $"{Sticks.EnableThrust} {Sticks.EnableYaw} {Sticks.EnablePitch} {Sticks.EnableRoll}");
            Assert.True(view.finished.activeSelf);
            Assert.All(items, i => Assert.Equal(view.passColor, i.label.color));
            NoExceptions();
        }

        /// <summary>
        /// Runs four gate courses in order, covering wrong-way and out-of-order crossings, and then
        /// the finished screen's restart, reset key and exit.
        /// </summary>
        [Fact]
        public void GateCoursesCountOnlyTheNextGateFlownForwardsThenTheTutorialRestartsOrMovesOn()
        {
            PassManager free = null, sprint = null, climb = null, turn = null;
            Tutorial(() =>
            {
                // The free course's gates face 180°, so only flying towards -z crosses them
                // forwards: first the gate at z = 8, then the one at z = 4.
                free = Course("Free", (new Vector3(0, 2, 4), 180), (new Vector3(0, 2, 8), 180));
                Step<PassTask>("Gates").passManager = free;
                sprint = Course("Sprint", (new Vector3(10, 2, 6), 0), (new Vector3(10, 2, 12), 0));
                Step<StraightSprintTask>("Sprint", sprint);
                climb = Course("Climb", (new Vector3(20, 2, 8), 0), (new Vector3(20, 6, 30), 0));
                Step<PrecisionAltitudeHoldTask>("Climb", climb);
                turn = Course("Turn", (new Vector3(30, 2, 6), 0), (new Vector3(40, 2, 12), 90));
                Step<CoordinatedTurnTask>("Turn", turn);
            }, "Tutorial2");
            var view = View;
            // The PreTask intro hides the description panel until Escape removes it; that same
            // Escape opens the pause menu, and a second Escape closes it.
            var intro = UnityEngine.Object.FindFirstObjectByType<PreTask>();
            Assert.False(view.descriptionLabel.transform.parent.gameObject.activeSelf);
            Stubs.Player.Run(0.5f);
            Stubs.Devices.Tap(KeyCode.Escape); // the intro gives way to the steps and the menu opens
            Assert.True(intro == null);
            Assert.True(view.descriptionLabel.transform.parent.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Stubs.Player.Run(0.5f);
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.Equal(1f, Time.timeScale);
            // Only the current step's course is active, and its next gate is highlighted.
            Assert.True(free.gameObject.activeSelf);
            Assert.False(sprint.gameObject.activeSelf);
            Assert.True(view.alertPointView.gameObject.activeSelf);
            Assert.True(free.passPoints[0].IsHighLight);

            var drone = Body.transform;
            Assert.True(FlyTo(Body, new Vector3(0, 1, 11), () => drone.position.z > 10));
            Assert.Equal(0, free.CurrIndex); // gate 1 crossed backwards
            Assert.True(FlyTo(Body, new Vector3(0, 1, 1), () => drone.position.z < 2));
            Assert.Equal(1, free.CurrIndex); // gate 2 crossed before gate 1 did not count
            Assert.True(free.passPoints[1].IsHighLight);
            // A passed gate plays passClip, and the finished course switches to overClip.
            Assert.Same(free.passClip, free.audioSource.clip);
            Assert.True(FlyTo(Body, new Vector3(0, 1, 11), () => drone.position.z > 10));
            Assert.Equal(1, free.CurrIndex);
            Assert.True(FlyTo(Body, new Vector3(0, 1, 5), () => _tasks.CurrIndex == 1));
            Assert.Same(free.overClip, free.audioSource.clip);
            Reached(1);
            Assert.False(free.gameObject.activeSelf);
            Assert.True(sprint.gameObject.activeSelf);

            // The sprint course leaves only pitch free.
            Assert.True(Locked(true, true, false, true));
            Assert.True(FlyTo(Body, new Vector3(10, 1, 20), () => _tasks.CurrIndex == 2));
            Reached(2);

            // The climb course leaves only thrust free, with pitch held at 0.3 so the drone keeps
            // moving forwards while it climbs.
            Assert.True(Locked(false, true, true, true));
            Assert.Equal(0.3f, Sticks.pitch); // held forward
            Assert.True(FlyTo(Body, new Vector3(20, 1, 0), () => climb.CurrIndex == 1));
            Assert.True(FlyTo(Body, new Vector3(20, 6, 0), () => _tasks.CurrIndex == 3));
            Reached(3);

            Assert.True(Locked(true, false, false, true));
            // The drone stops just short of z = 12 after passing the turn's first gate, turns 90°,
            // and then crosses the second gate at x = 40 flying along +x.
            Assert.True(FlyTo(Body, new Vector3(30, 1, 12), () => Body.velocity.magnitude < 0.3f && drone.position.z > 11.5f));
            Assert.Equal(1, turn.CurrIndex);
            Assert.True(Turn(drone, 90));
            Assert.True(FlyTo(Body, new Vector3(50, 1, 12), () => turn.IsOver));
            Stubs.Player.Step();
            Assert.True(_tasks.CurrTask.IsCompleted);
            Assert.Contains(("恭喜你已经完成全部教程", AlertInfoType.General), _alerts);
            Assert.True(view.finished.activeSelf);
            // Unlike the first tutorial, finishing here leaves the last step's stick locks as they
            // were.
            Assert.True(Locked(true, false, false, true));

            // Restarting returns to step one, frees all four sticks and puts the drone back at the
            // first start.
            Stubs.UI.Click(view.restartBtn);
            Assert.Equal(0, _tasks.CurrIndex);
            Assert.False(_tasks.CurrTask.IsCompleted);
            Assert.False(view.finished.activeSelf);
            Assert.True(Locked(false, false, false, false)); // the reset gate steps give the sticks back
            Near(_tasks.CurrTask.startTrans.position, Body.position);
            Assert.True(FlyTo(Body, new Vector3(0, 1, 11), () => drone.position.z > 10));
            // K puts the drone back at the current step's start after it has flown away.
            Stubs.Devices.Tap(KeyCode.K);
            Near(_tasks.CurrTask.startTrans.position, Body.position);

            // Registering "Tutorial2" with an empty setup lets the exit button's load finish; the
            // exit also sets trainingSceneIndex to 1.
            Stubs.Scenes.Register("Tutorial2", () => { });
            Stubs.UI.Click(view.exitBtn);
            Assert.Equal(1, GameManager.Instance.trainingSceneIndex);
            Assert.True(Stubs.Player.RunUntil(() => SceneManager.GetActiveScene().name == "Tutorial2", 5));
            NoExceptions();
        }
    }
}
