// Stand-in for the Unity engine's VideoPlayer: prepares by reading the clip's length from the MP4 file, then plays as state that advances with time (nothing is decoded or drawn).
using System;
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool _preparing;
        private double _time;

        public event EventHandler prepareCompleted;

        private string _url;

        /// <summary>A new url stops playback and drops the preparation, so the next Play or Prepare reads the new file.</summary>
        public string url
        {
            get => _url;
            set
            {
                if (_url == value) return;
                _url = value;
                Stop();
                _preparing = false;
                isPrepared = false;
                frameCount = 0;
            }
        }
        public double frameRate { get; private set; } = 30;
        public ulong frameCount { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isLooping { get; set; }

        public long frame
        {
            get => (long)Math.Floor(_time * frameRate);
            set => _time = value / frameRate;
        }

        public double time
        {
            get => _time;
            set => _time = value;
        }

        static VideoPlayer()
        {
            Stubs.Engine.UpdateHooks += Advance;
        }

        /// <summary>Readies the clip; prepareCompleted is raised in the next frame.</summary>
        public void Prepare()
        {
            frameCount = (ulong)Math.Round(ReadSeconds(url) * frameRate);
            _preparing = true;
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            _time = 0;
        }

        private static void Advance()
        {
            foreach (var p in Object.FindObjectsOfType<VideoPlayer>())
            {
                if (!p.enabled) continue;
                if (p._preparing)
                {
                    p._preparing = false;
                    p.isPrepared = true;
                    p.prepareCompleted?.Invoke(p);
                }
                if (!p.isPlaying) continue;
                p._time += Time.deltaTime;
                if (p.frame >= (long)p.frameCount)
                {
                    if (p.isLooping && p.frameCount > 0) p._time = 0;
                    else p.Stop();
                }
            }
        }

        /// <summary>The movie length from the MP4 'mvhd' box (timescale and duration); 0 when the file is missing or not MP4.</summary>
        private static double ReadSeconds(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return 0;
            var b = File.ReadAllBytes(path);
            for (int i = 0; i + 32 < b.Length; i++)
            {
                if (b[i] != 'm' || b[i + 1] != 'v' || b[i + 2] != 'h' || b[i + 3] != 'd') continue;
                int p = i + 4;
                bool v1 = b[p] == 1;
                p += 4 + (v1 ? 16 : 8);
                uint scale = Be(b, p, 4);
                ulong duration = v1 ? ((ulong)Be(b, p + 4, 4) << 32) | Be(b, p + 8, 4) : Be(b, p + 4, 4);
                return scale == 0 ? 0 : (double)duration / scale;
            }
            return 0;
        }

        private static uint Be(byte[] b, int p, int n)
        {
            uint v = 0;
            for (int i = 0; i < n; i++) v = (v << 8) | b[p + i];
            return v;
        }
    }
}
