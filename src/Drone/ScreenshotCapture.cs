/*
 * Renders targetCamera off screen into a temporary RenderTexture at captureSize and copies the
 * result into a new RGBA32 Texture2D, which is returned and also kept in captureTextureList. The
 * component owns those textures and destroys them all in OnDestroy, so returned textures are not
 * valid after it is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    public class ScreenshotCapture : MonoBehaviour
    {
        public Camera targetCamera;
        public Vector2Int captureSize = new Vector2Int(1920, 1080);

        public List<Texture2D> captureTextureList = new List<Texture2D>();

        public UnityEvent onCaptureStart;
        public UnityEvent onCaptureEnd;
        public Texture2D CaptureScreenshot()
        {
            onCaptureStart?.Invoke();

            // 激活相机以确保渲染
            targetCamera.enabled = true;

            // 创建 RenderTexture
            RenderTexture renderTexture = new RenderTexture(captureSize.x, captureSize.y, 24);
            targetCamera.targetTexture = renderTexture;

            // 渲染相机到 RenderTexture
            targetCamera.Render();

            // 检索渲染图像到 Texture2D
            RenderTexture.active = renderTexture;
            Texture2D screenshot = new Texture2D(captureSize.x, captureSize.y, TextureFormat.RGBA32, false);
            // ReadPixels copies from the active render target, which is why the RenderTexture is
            // made active first.
            screenshot.ReadPixels(new Rect(0, 0, captureSize.x, captureSize.y), 0, 0);
            screenshot.Apply();

            // 重置相机目标和渲染目标
            targetCamera.targetTexture = null;
            RenderTexture.active = null;

            // 清理 RenderTexture
            Destroy(renderTexture);

            // 禁用相机
            targetCamera.enabled = false;
            // The camera is left disabled after every capture, whatever its state before.
            captureTextureList.Add(screenshot);

            onCaptureEnd?.Invoke();

            return screenshot;
        }

        private void OnDestroy()
        {
            for (int i = 0; i < captureTextureList.Count; i++)
            {
                Destroy(captureTextureList[i]);
            }
            captureTextureList.Clear();
        }
    }
}
