// Stand-in for Cinemachine's virtual camera (the namespace the game imports); its members come with the views that drive it.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }
}
