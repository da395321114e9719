// Stand-in for the Unity engine's Microphone: one device that records into a clip as frames pass, silence unless the driver feeds samples (Stubs.Devices.MicrophoneInput).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        private const string Device = "Microphone";
        private static AudioClip _clip;
        private static bool _loop;
        private static double _position;
        internal static readonly Queue<float> Heard = new Queue<float>();

        static Microphone()
        {
            Stubs.Engine.FrameStartHooks += Record;
            Stubs.Engine.ResetHooks += () =>
            {
                _clip = null;
                Heard.Clear();
            };
        }

        public static string[] devices => new[] { Device };

        /// <summary>Starts recording a mono clip of the given length; null or "" is the default device.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Known(deviceName)) return null;
            _clip = AudioClip.Create(Device, lengthSec * frequency, 1, frequency, false);
            _loop = loop;
            _position = 0;
            return _clip;
        }

        public static void End(string deviceName)
        {
            if (Known(deviceName)) _clip = null;
        }

        public static bool IsRecording(string deviceName) => Known(deviceName) && _clip != null;

        /// <summary>The sample the recording has reached in its clip (0 when not recording).</summary>
        public static int GetPosition(string deviceName) => IsRecording(deviceName) ? (int)_position : 0;

        private static bool Known(string deviceName) => string.IsNullOrEmpty(deviceName) || deviceName == Device;

        /// <summary>Each frame the unscaled frame time of sound is written at the position; a clip that does not loop ends the recording when full.</summary>
        private static void Record()
        {
            if (_clip == null) return;
            int from = (int)_position;
            _position += _clip.frequency * (double)Time.unscaledDeltaTime;
            int count = (int)_position - from;
            var sound = new float[1];
            for (int i = 0; i < count; i++)
            {
                int at = from + i;
                if (at >= _clip.samples)
                {
                    if (!_loop)
                    {
                        _position = _clip.samples;
                        _clip = null;
                        return;
                    }
                    at %= _clip.samples;
                }
                sound[0] = Heard.Count > 0 ? Heard.Dequeue() : 0f;
                _clip.SetData(sound, at);
            }
            if (_loop) _position %= _clip.samples;
        }
    }
}
