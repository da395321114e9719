/*
 * Checks that ScreenshotCapture renders its camera into a 1920x1080 texture, fires its start and
 * end events once each, afterwards disables the camera and clears both render targets, and keeps
 * the texture in its list until the object is destroyed. The texture survives a PNG base64 round
 * trip at the same size and pixels, and null or unparseable input returns null.
 */
using Drone;
using UnityEngine;
using Xunit;

namespace Tests.Evreno
{
    public class ScreenshotTests : GameTest
    {
        [Fact]
        public void TheCameraRendersIntoABlank1920x1080TextureThatRoundTripsThroughPngBase64()
        {
            var go = new GameObject("TrackCamera");
            // Unity runs no Awake on an inactive object, so the camera and listeners are wired
            // before the component starts.
            go.SetActive(false);
            var camera = go.AddComponent<Camera>();
            var shot = go.AddComponent<ScreenshotCapture>();
            shot.targetCamera = camera;
            int started = 0, ended = 0;
            shot.onCaptureStart.AddListener(() => started++);
            shot.onCaptureEnd.AddListener(() => ended++);
            go.SetActive(true);

            var picture = shot.CaptureScreenshot();
            Assert.Equal((1920, 1080, 1, 1), (picture.width, picture.height, started, ended));
            Assert.Equal(picture.GetPixel(0, 0), picture.GetPixel(1919, 1079)); // the renderer stand-in leaves it blank
            // After the capture, the camera is disabled and both the camera's target and the
            // active render texture are cleared.
            Assert.Equal((false, null, null), (camera.enabled, camera.targetTexture, RenderTexture.active));
            Assert.Same(picture, shot.captureTextureList[0]);

            var text = Texture2DPngUtil.SerializeToPngBase64(picture);
            var back = Texture2DPngUtil.DeserializeFromPngBase64(text);
            Assert.Equal((1920, 1080), (back.width, back.height));
            Assert.Equal(picture.GetPixel(960, 540), back.GetPixel(960, 540));
            Assert.Null(Texture2DPngUtil.SerializeToPngBase64(null));
            Assert.Null(Texture2DPngUtil.DeserializeFromPngBase64(null));
            // Text that is not a valid picture returns null instead of throwing.
            Assert.Null(Texture2DPngUtil.DeserializeFromPngBase64("not a picture!"));

            Object.Destroy(go); // the captures go with it
            Stubs.Player.Step(2);
            // Unity's equality reports a destroyed object as null, and the two steps let the
            // destruction take place.
            Assert.True(picture == null);
            NoExceptions();
        }
    }
}
