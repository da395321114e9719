/*
 * Exercises HUD pieces and scene props outside a flight. It covers the alert view, with one item
 * per alert type and a three-second timeout, and the audio manager, which applies saved mixer
 * volumes and plays the click sound on UI clicks. It also covers a door, a distance-culled light
 * and a water material, driven by the pilot's position and the clock. Each object is built
 * inactive and activated once its fields are set.
 */
using Drone;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Sessions
{
    public class HudAndPropsTests : SessionTest
    {
        [Fact]
        public void EachAlertTypeShowsInItsItemAndHidesAfterThreeSeconds()
        {
            var canvas = Canvas();
            var view = Alerts(canvas);
            canvas.SetActive(true);
            // Sends one message per alert type, each being the type's name plus "!", so item i
            // should show type i.
            foreach (AlertInfoType type in System.Enum.GetValues(typeof(AlertInfoType)))
                GameManager.onAlertInfo(type + "!", type);
            for (int i = 0; i < 4; i++)
            {
                Assert.True(view.items[i].gameObject.activeSelf);
                Assert.Equal((AlertInfoType)i + "!", view.items[i].label.text);
            }

            // After 2 s, a new warning restarts only its own clock. At 3.1 s General and
            // BigGeneral have timed out while the 1.1 s old warning is still up. Two more seconds
            // bring the warning to 3.1 s, and it hides.
            Stubs.Player.Run(2f);
            GameManager.onAlertInfo("again", AlertInfoType.Warning); // a new message starts its 3 s afresh
            Stubs.Player.Run(1.1f);
            Assert.False(view.items[(int)AlertInfoType.General].gameObject.activeSelf);
            Assert.False(view.items[(int)AlertInfoType.BigGeneral].gameObject.activeSelf);
            Assert.True(view.items[(int)AlertInfoType.Warning].gameObject.activeSelf);
            Assert.Equal("again", view.items[(int)AlertInfoType.Warning].label.text);
            Stubs.Player.Run(2f);
            Assert.False(view.items[(int)AlertInfoType.Warning].gameObject.activeSelf);

            GameManager.onAlertInfo("locked", AlertInfoType.Error);
            GameManager.onAlertInfo("", AlertInfoType.Error); // an empty message clears at once
            Assert.False(view.items[(int)AlertInfoType.Error].gameObject.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void SavedVolumesGoOnTheMixerAndUiClicksPlayTheClickSound()
        {
            // Volumes are saved before the manager exists; on activation they should show as the
            // mixer's BackgroundVolume and FlyVolume parameters.
            CacheManager.SetBackgroundVolume(-20);
            CacheManager.SetFlyVolume(-35);
            var go = new GameObject("AudioManager");
            go.SetActive(false);
            var audio = go.AddComponent<AudioManager>();
            audio.audioMixer = new AudioMixer();
            audio.clickSource = go.AddComponent<AudioSource>();
            // A 0.1 s mono clip: 4410 samples at 44100 Hz.
            audio.clickSource.clip = AudioClip.Create("click", 4410, 1, 44100, false);
            go.SetActive(true);
            var canvas = Canvas();
            var button = Btn("Ok", canvas.transform);
            button.gameObject.AddComponent<ClickSound>();
            canvas.SetActive(true);
            Stubs.Player.Step();

            Assert.True(audio.audioMixer.GetFloat("BackgroundVolume", out var music));
            Assert.True(audio.audioMixer.GetFloat("FlyVolume", out var flight));
            Assert.Equal((-20f, -35f), (music, flight));
            Assert.False(audio.clickSource.isPlaying);
            Stubs.UI.Click(button);
            Assert.True(audio.clickSource.isPlaying);
            NoExceptions();
        }

        [Fact]
        public void TheDoorOpensAndClosesForAPlayerCloseByTheLightFollowsDistanceAndTheWaterMoves()
        {
            // The pilot stands 1.5 m in front of the door at z = 0, with the camera 3 m back on
            // the same line, so the screen centre looks at the door.
            var player = Place("Pilot", new Vector3(0, 1, -1.5f), "Player");
            var eye = Place("Main Camera", new Vector3(0, 1, -3), "MainCamera");
            eye.gameObject.AddComponent<Camera>();
            var door = new GameObject("Door") { tag = "Door" };
            door.SetActive(false);
            door.transform.position = new Vector3(0, 1, 0);
            door.AddComponent<BoxCollider>().size = new Vector3(1, 2, 0.2f);
            var animation = door.AddComponent<Animation>();
            door.AddComponent<Door>();
            var lamp = new GameObject("Lamp");
            lamp.SetActive(false);
            var light = lamp.AddComponent<Light>();
            lamp.AddComponent<LightOptimize>().availableDistance = 10;
            var water = new GameObject("Water");
            water.SetActive(false);
            var material = new Material(Shader.Find("FX/Water"));
            material.SetVector("WaveSpeed", new Vector4(10, 20, -10, 5));
            material.SetFloat("_WaveScale", 0.1f);
            water.AddComponent<MeshRenderer>().sharedMaterial = material;
            water.AddComponent<WaterSample>();
            door.SetActive(true);
            lamp.SetActive(true);
            water.SetActive(true);
            Stubs.Devices.MoveMouse(new Vector2(Screen.width / 2f, Screen.height / 2f)); // on the door
            Stubs.Player.Step();

            // Consecutive taps in reach toggle the door between its open and close clips.
            Stubs.Devices.Tap(KeyCode.LeftControl); // Fire1
            Assert.True(animation.IsPlaying("DoorOpen"));
            Stubs.Devices.Tap(KeyCode.LeftControl);
            Assert.True(animation.IsPlaying("DoorClose"));
            // At 2.5 m from the door the tap does nothing, so the close clip is still the one
            // playing.
            player.position = new Vector3(0, 1, -2.5f); // too far to reach it
            Stubs.Devices.Tap(KeyCode.LeftControl);
            Assert.True(animation.IsPlaying("DoorClose"));

            // The lamp's reach is 10 m; once the pilot is at z = 12, one frame is expected to
            // switch the light off.
            Assert.True(light.enabled);
            player.position = new Vector3(0, 1, 12);
            Stubs.Player.Step();
            Assert.False(light.enabled);

            // Expected offset: the material's speed vector times Time.time / 20 times the 0.1 wave
            // scale, wrapped into 0..1. For example, at Time.time = 10, x = Repeat(10 × 0.05, 1) =
            // 0.5.
            var t = Time.time / 20 * 0.1f;
            var offset = material.GetVector("_WaveOffset");
            Assert.Equal(Mathf.Repeat(10 * t, 1), offset.x, 3);
            Assert.Equal(Mathf.Repeat(-10 * t, 1), offset.z, 3);
            NoExceptions();
        }
    }
}
