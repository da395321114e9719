/*
 * Keeps the background and flight volumes in step across three places: a backing field, the named
 * float parameters of the assigned AudioMixer, and CacheManager. On Start both are read back from
 * CacheManager and pushed through the setters, and PlayClickSound replays the single clickSource.
 */
using UnityEngine;
using UnityEngine.Audio;
using JALSALOR.Foundation;

namespace Drone
{
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public AudioMixer audioMixer;
        public AudioSource clickSource;

        private float _backgroundVolume;
        public float BackgroundVolume
        {
            get => _backgroundVolume;
            // Every assignment, including the ones made in Start, also writes the value back to
            // CacheManager.
            set
            {
                _backgroundVolume = value;
                audioMixer.SetFloat("BackgroundVolume", value);
                CacheManager.SetBackgroundVolume(value);
            }
        }
        private float _flyVolume;
        public float FlyVolume
        {
            get => _flyVolume;
            set
            {
                _flyVolume = value;
                audioMixer.SetFloat("FlyVolume", value);
                CacheManager.SetFlyVolume(value);
            }
        }

        private void Start()
        {
            FlyVolume = CacheManager.GetFlyVolume();
            BackgroundVolume = CacheManager.GetBackgroundVolume();
        }

        public void PlayClickSound()
        {
            clickSource.Play();
        }
    }
}
