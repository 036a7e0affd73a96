// Stand-in for DG.Tweening (DOTween): tweens, sequences, eases and DOTween's static entry points.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public enum Ease { Linear, InQuad, OutQuad, InBack }

    public enum PathType { Linear }

    public enum PathMode { Ignore }

    public enum ShakeRandomnessMode { Full }

    /// <summary>
    /// Something that plays over time: after its delay it renders its progress each frame, reaches
    /// its end, runs OnComplete and is done. Top-level tweens advance in EngineLoop.FrameWork by
    /// scaled time; tweens placed in a sequence are driven by the sequence only.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal float Delay;
        internal float Duration;
        internal double Elapsed;
        internal Ease EaseType = Ease.OutQuad;
        internal Action OnCompleteAction;
        internal bool Killed, Paused, Started, Completed;

        protected Tween() => DOTween.Add(this);

        internal float Span => Delay + Duration;

        /// <summary>Stops the tween where it is; the game never asks it to complete first.</summary>
        public void Kill(bool complete = false) => Killed = true;

        /// <summary>Moves to this time since the tween was made (delay included).</summary>
        internal void Goto(double time)
        {
            // Within 10 µs of the end counts as the end, so n frames of dt end an n·dt tween despite rounding.
            bool end = time >= Span - 1e-5;
            Elapsed = end ? Span : time;
            if (Elapsed < Delay) return;
            if (!Started)
            {
                Started = true;
                Startup();
            }
            Render(end ? Duration : Elapsed - Delay);
            if (end && !Completed)
            {
                Completed = true;
                OnCompleteAction?.Invoke();
            }
        }

        protected virtual void Startup()
        {
        }

        protected abstract void Render(double localTime);

        // Exact at t = 1, so a tween ends on its end value.
        internal static float Lerp(float a, float b, float t) => t == 1f ? b : a + (b - a) * t;

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => t == 1f ? b : a + (b - a) * t;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InBack: return t * t * (2.70158f * t - 1.70158f);
                default: return t;
            }
        }
    }

    /// <summary>A tween of one value: reads its start on starting, then sets the eased value each frame.</summary>
    public class Tweener : Tween
    {
        private readonly Func<Action<float>> _startup;
        private Action<float> _apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            Target = target;
            Duration = duration;
            _startup = startup;
        }

        protected override void Startup() => _apply = _startup();

        protected override void Render(double localTime)
            => _apply(localTime >= Duration ? 1f : Evaluate(EaseType, (float)(localTime / Duration)));
    }

    /// <summary>Tweens laid on a timeline: appended ones one after another, joined ones together.</summary>
    public class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> _items = new List<(float, Tween)>();
        private float _lastStart;

        internal Sequence() => EaseType = Ease.Linear;

        public Sequence Append(Tween tween) => Insert(Duration, tween);

        public Sequence Join(Tween tween) => Insert(_lastStart, tween);

        private Sequence Insert(float start, Tween tween)
        {
            DOTween.Remove(tween);
            _items.Add((start, tween));
            _lastStart = start;
            Duration = Math.Max(Duration, start + tween.Span);
            return this;
        }

        protected override void Render(double localTime)
        {
            // At the sequence's end every tween in it is at its end.
            foreach (var (start, tween) in _items)
            {
                if (localTime < start || tween.Completed || tween.Killed) continue;
                tween.Goto(localTime >= Duration ? tween.Span : localTime - start);
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.FrameWork += Update;
            EngineLoop.ResetWork += () =>
            {
                foreach (var tween in _tweens) tween.Killed = true;
                _tweens.Clear();
            };
        }

        internal static void Add(Tween tween) => _tweens.Add(tween);

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        internal static int KillTarget(object target)
        {
            int count = 0;
            foreach (var tween in _tweens)
            {
                if (tween.Target != target || tween.Killed) continue;
                tween.Kill();
                count++;
            }
            return count;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new Tweener(null, duration, () =>
            {
                float from = getter();
                return t => setter(Tween.Lerp(from, endValue, t));
            });

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new Tweener(null, duration, () =>
            {
                int from = getter();
                return t => setter((int)Math.Round(Tween.Lerp(from, endValue, t)));
            });

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => new Tweener(null, duration, () =>
            {
                Color from = getter();
                return t => setter(new Color(Tween.Lerp(from.r, endValue.r, t), Tween.Lerp(from.g, endValue.g, t),
                    Tween.Lerp(from.b, endValue.b, t), Tween.Lerp(from.a, endValue.a, t)));
            });

        public static Sequence Sequence() => new Sequence();

        public static void PauseAll()
        {
            foreach (var tween in _tweens) tween.Paused = true;
        }

        public static void PlayAll()
        {
            foreach (var tween in _tweens) tween.Paused = false;
        }

        private static void Update()
        {
            // Tweens made during this update (e.g. by OnComplete) first advance next frame.
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.Killed || tween.Paused) continue;
                tween.Goto(tween.Elapsed + Time.deltaTime);
                if (tween.Completed) tween.Killed = true;
            }
            _tweens.RemoveAll(tween => tween.Killed);
        }
    }

    /// <summary>Chained settings, usable on any tween type.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.EaseType = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.Delay = delay;
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.OnCompleteAction = action;
            return tween;
        }
    }
}
