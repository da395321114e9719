// Stand-in for the Unity engine's audio: clips hold samples, sources play as state that advances with time, the mixer holds its exposed parameters; no sound is made.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> Playing = new List<AudioSource>();
        private readonly List<float> _oneShotsLeft = new List<float>();

        static AudioSource()
        {
            Stubs.Engine.UpdateHooks += Advance;
            Stubs.Engine.ResetHooks += () => Playing.Clear();
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
            if (isPlaying && !Playing.Contains(this)) Playing.Add(this);
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        public void Pause() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot == null) return;
            _oneShotsLeft.Add(oneShot.length);
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        /// <summary>Playback time moves on with unscaled frame time (paused listeners hold it); a clip that is not looped stops at its end.</summary>
        private static void Advance()
        {
            foreach (var s in Playing.ToArray())
            {
                if (s == null) { Playing.Remove(s); continue; }
                if (AudioListener.pause && !s.ignoreListenerPause) continue;
                float dt = Time.unscaledDeltaTime * Mathf.Abs(s.pitch);
                for (int i = s._oneShotsLeft.Count - 1; i >= 0; i--)
                    if ((s._oneShotsLeft[i] -= dt) <= 0) s._oneShotsLeft.RemoveAt(i);
                if (s.isPlaying)
                {
                    s.time += dt;
                    if (s.time >= s.clip.length)
                    {
                        if (s.loop && s.clip.length > 0) s.time %= s.clip.length;
                        else s.Stop();
                    }
                }
                if (!s.isPlaying && s._oneShotsLeft.Count == 0) Playing.Remove(s);
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and true returned, while Unity returns false for a name that is not
        /// an exposed parameter; Unity's GetFloat also reads exposed parameters never set, which
        /// give false here.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
