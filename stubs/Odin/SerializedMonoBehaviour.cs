// Stand-in for Odin Inspector's SerializedMonoBehaviour: a MonoBehaviour whose extra serialization only matters in the editor.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}
