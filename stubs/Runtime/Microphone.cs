// The stand-in's device side for the microphone: what the player says into it.
using UnityEngine;

namespace Stubs
{
    public static partial class Devices
    {
        /// <summary>Sound the microphone hears next, one sample a recorded sample; after it, silence.</summary>
        public static void MicrophoneInput(params float[] samples)
        {
            foreach (var s in samples) Microphone.Heard.Enqueue(s);
        }
    }
}
