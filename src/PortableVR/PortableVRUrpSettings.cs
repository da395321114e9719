using System;
using UnityEngine;

namespace PortableVR
{
    /// <summary>The eye images' render settings, copied to both eyes by PortableVRLensRenderer.</summary>
    [Serializable]
    public sealed class PortableVRUrpSettings
    {
        [Tooltip("每只眼睛的渲染分辨率相对半块屏幕像素的比例。")]
        [Range(0.5f, 2f)] public float renderScale = 1f;
        [Tooltip("每只眼睛的多重采样数（1 为关闭）。")]
        public int msaaSamples = 1;
    }
}
