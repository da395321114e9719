using UnityEngine;

namespace DroneUI.ThermalVision
{
    /// <summary>
    /// 标记不参与热成像效果的相机（例如小地图俯视相机）。
    /// ThermalVisionRendererFeature adds no pass for a camera that carries this component.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ThermalVisionExcludedCamera : MonoBehaviour
    {
    }
}
