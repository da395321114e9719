// Stand-in for DOTween (DG.Tweening): tweens that really move their value over the duration on the engine loop, with easing, unscaled updates, callbacks and Kill.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBounce, OutBounce, InOutBounce }

    public enum UpdateType { Normal, Late, Fixed, Manual }

    public abstract class Tween
    {
        private static readonly List<Tween> Active = new List<Tween>();

        static Tween()
        {
            Stubs.Engine.UpdateHooks += UpdateAll;
            Stubs.Engine.ResetHooks += () => Active.Clear();
        }

        internal Object target;
        internal float duration, delay, elapsed;
        internal bool unscaled, started, playing = true, killed, isComplete;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete, onStart, onUpdate, onKill;
        public float timeScale = 1f;

        protected Tween()
        {
            Active.Add(this);
        }

        protected abstract void Begin();
        protected abstract void Apply(float t);

        private static void UpdateAll()
        {
            foreach (var t in Active.ToArray()) t.Tick(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        private void Tick(float dt)
        {
            if (killed || !playing) return;
            if (!ReferenceEquals(target, null) && target == null)
            {
                Kill();
                return;
            }
            elapsed += dt * timeScale;
            if (elapsed < delay) return;
            if (!started)
            {
                started = true;
                Begin();
                onStart?.Invoke();
            }
            float p = duration <= 0 ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            Apply(Evaluate(ease, p));
            onUpdate?.Invoke();
            if (p >= 1f) Finish();
        }

        private void Finish()
        {
            isComplete = true;
            Active.Remove(this);
            killed = true;
            onComplete?.Invoke();
            onKill?.Invoke();
        }

        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.OutBounce: return Bounce(t);
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        private static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete)
            {
                if (!started) { started = true; Begin(); }
                Apply(1f);
                Finish();
                return;
            }
            killed = true;
            Active.Remove(this);
            onKill?.Invoke();
        }

        internal static int KillTarget(Object target, bool complete)
        {
            var tweens = Active.FindAll(t => t.target == target);
            foreach (var t in tweens) t.Kill(complete);
            return tweens.Count;
        }

        public void Complete() => Kill(true);
        public void Play() => playing = true;
        public void Pause() => playing = false;

        public void Restart()
        {
            elapsed = 0;
            playing = true;
            if (started) Apply(0f);
            // A killed or completed tween rejoins the active list here and plays again, unlike
            // DOTween, where a killed tween can no longer be used.
            if (killed)
            {
                killed = false;
                isComplete = false;
                Active.Add(this);
            }
        }

        public bool IsActive() => !killed;
        public bool IsPlaying() => !killed && playing;
        public bool IsComplete() => isComplete;
        public float Duration(bool includeLoops = true) => duration;
        public float Elapsed(bool includeLoops = true) => Mathf.Max(0, elapsed - delay);
    }

    public class Tweener : Tween
    {
        private readonly Func<float> _getStart;
        private readonly Action<float, float> _set;
        private float _from;
        private readonly float _to;

        internal Tweener(Object target, Func<float> get, Action<float, float> set, float to, float duration)
        {
            this.target = target;
            _getStart = get;
            _set = set;
            _to = to;
            this.duration = duration;
        }

        protected override void Begin()
        {
            _from = _getStart();
        }

        protected override void Apply(float t) => _set(_from, Mathf.LerpUnclamped(_from, _to, t));
    }

    /// <summary>A tween of any value driven by a 0..1 progress (vectors, quaternions).</summary>
    internal sealed class ProgressTweener<T> : Tweener
    {
        internal ProgressTweener(Object target, Func<T> get, Action<T> set, Func<T, float, T> lerp, float duration)
            : base(target, () => 0f, null, 1f, duration)
        {
            T start = default;
            _begin = () => start = get();
            _apply = p => set(lerp(start, p));
        }

        private readonly Action _begin;
        private readonly Action<float> _apply;
        protected override void Begin() => _begin();
        protected override void Apply(float t) => _apply(t);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        /// <summary>
        /// The update type is ignored in this stub, so Late, Fixed and Manual tweens still advance
        /// in the same per-frame pass as Normal ones, unlike DOTween, which runs each in its own
        /// loop or only when updated by hand.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

    }

    public static class DOVirtual
    {
        private sealed class Delay : Tween
        {
            protected override void Begin() { }
            protected override void Apply(float t) { }
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Delay { duration = delay, unscaled = ignoreTimeScale, ease = Ease.Linear };
            t.onComplete = callback;
            return t;
        }
    }

    /// <summary>The shortcut extensions on engine components.</summary>
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => Tween.KillTarget(target, complete);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, () => target.alpha, (_, v) => target.alpha = v, endValue, duration);

        /// <summary>
        /// Snapping is ignored in this stub, so positions stay fractional, while DOTween rounds
        /// them to whole values when it is set.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, () => target.anchoredPosition.x, (_, v) => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);

        /// <summary>
        /// Snapping is ignored here too.
        /// </summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, () => target.anchoredPosition.y, (_, v) => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new ProgressTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, (s, p) => Vector3.LerpUnclamped(s, endValue, p), duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) => DOScale(target, Vector3.one * endValue, duration);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            new ProgressTweener<Quaternion>(target, () => target.rotation, v => target.rotation = v, (s, p) => Quaternion.Slerp(s, endValue, p), duration);
    }
}
