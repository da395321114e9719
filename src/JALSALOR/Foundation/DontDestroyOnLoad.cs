/*
 * Keeps its GameObject alive across scene loads, applied in Start rather than Awake.
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
