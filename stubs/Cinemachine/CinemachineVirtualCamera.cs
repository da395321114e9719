// Stand-in for Cinemachine's virtual camera: it holds what it follows and looks at, its lens, and its body and aim stages (nothing moves the real camera).
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    /// <summary>A pipeline stage (body or aim); it sits on the virtual camera's child object, as the asset keeps them.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    /// <summary>Body stage: keeps the camera at an offset from the Follow target.</summary>
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0, 0, -10);
    }

    /// <summary>Aim stage: aims at the LookAt target plus an offset.</summary>
    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60 };

        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }

        /// <summary>The stage of that type in this camera's pipeline, or null when it has none.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }
}
