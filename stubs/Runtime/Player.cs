// The stand-in's public loop driver: runs the engine's frames for the host and the tests.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Stubs
{
    /// <summary>The loop's SynchronizationContext: await and async void continue on the loop, drained each frame.</summary>
    internal sealed class LoopContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public void Drain()
        {
            int n = _queue.Count;
            while (n-- > 0 && _queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void Clear()
        {
            while (_queue.TryDequeue(out _)) { }
        }
    }

    public static class Player
    {
        private static readonly LoopContext Context = new LoopContext();
        private static float _fixedAccumulator;

        /// <summary>Seconds each frame advances (unscaled).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Makes the loop's context current on the calling thread, so awaits return to the loop.</summary>
        public static void Attach() => SynchronizationContext.SetSynchronizationContext(Context);

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames for the given unscaled seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime - 1e-4f));
            Step(frames);
        }

        /// <summary>Runs frames until the condition holds or the unscaled time limit passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float limitSeconds = 30f)
        {
            float end = Time.unscaledTime + limitSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return condition();
                Frame();
            }
            return true;
        }

        /// <summary>Runs frames paced at real time until Application.Quit (or the optional limit in seconds).</summary>
        public static void RunUntilQuit(float limitSeconds = float.PositiveInfinity, bool realtime = true)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            float start = Time.unscaledTime, end = start + limitSeconds;
            while (!QuitRequested && Time.unscaledTime < end)
            {
                Frame();
                if (realtime)
                {
                    var ahead = (Time.unscaledTime - start) * 1000.0 - clock.Elapsed.TotalMilliseconds;
                    if (ahead > 1) Thread.Sleep((int)ahead);
                }
            }
        }

        private static void Frame()
        {
            Attach();
            Time.frameCount++;
            Time._unscaledDeltaTime = FrameTime;
            Time._unscaledTime += FrameTime;
            Time._deltaTime = Mathf.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
            Time._time += Time._deltaTime;

            Engine.FrameStart();
            Context.Drain();
            Engine.RunStarts();

            _fixedAccumulator += Time._deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixed = true;
                try { Engine.FixedStep(); }
                finally { Time._inFixed = false; }
            }

            Engine.RunStarts();
            Engine.Update();
            Engine.LateUpdate();
            Engine.FlushDestroy();
            Input.EndFrame();
        }

        /// <summary>Destroys everything and starts the engine afresh: time, scenes, input, pending work.</summary>
        public static void Reset()
        {
            Attach();
            Engine.Clear();
            Context.Clear();
            Time.Reset();
            _fixedAccumulator = 0;
            QuitRequested = false;
            FrameTime = 1f / 60f;
            Devices.Reset();
        }
    }
}
