// Stand-in for PrimeTween: tweens that ease a target's value each frame on scaled or unscaled time,
// sequences that group them, and awaiting a tween.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace PrimeTween
{
    public enum Ease { Default, Linear, OutElastic }
    public enum UpdateType { Default }

    internal class TweenData
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal bool unscaled, done, completed;
        internal Ease ease;
        internal Action<float> apply;
        internal Action onComplete, continuations;
        internal List<TweenData> group;

        internal static readonly List<TweenData> running = new();

        internal void Finish(bool complete)
        {
            if (done) return;
            done = true;
            completed = complete;
            running.Remove(this);
            if (complete) { apply?.Invoke(1); onComplete?.Invoke(); }
            continuations?.Invoke();
        }
    }

    public struct TweenAwaiter : INotifyCompletion
    {
        internal TweenData data;
        public bool IsCompleted => data == null || data.done;
        public void OnCompleted(Action continuation) => data.continuations += continuation;
        public void GetResult() { }
    }

    public struct Tween
    {
        internal TweenData data;
        public void Stop() => data?.Finish(false);
        public TweenAwaiter GetAwaiter() => new() { data = data };

        static float Eased(Ease ease, float t) => ease switch
        {
            Ease.Linear => t,
            Ease.OutElastic => t >= 1 ? 1 : MathF.Pow(2, -10 * t) * MathF.Sin((t * 10 - 0.75f) * (2 * MathF.PI / 3)) + 1,
            _ => 1 - (1 - t) * (1 - t)
        };

        static Tween Start(UnityEngine.Object target, float duration, Ease ease, bool unscaled, Action<float> apply)
        {
            var d = new TweenData { target = target, duration = duration, ease = ease, unscaled = unscaled, apply = apply };
            TweenData.running.Add(d);
            return new Tween { data = d };
        }

        static Tween Lerp(Transform t, Func<Vector3> from, Vector3 to, float duration, Ease ease, bool unscaled, Action<Vector3> set)
        {
            Vector3? start = null;
            return Start(t, duration, ease, unscaled, k => set(Vector3.Lerp(start ??= from(), to, k)));
        }

        public static Tween Scale(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false) =>
            Lerp(target, () => target.localScale, endValue, duration, ease, useUnscaledTime, v => target.localScale = v);

        public static Tween Scale(Transform target, Vector3 startValue, Vector3 endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false) =>
            Lerp(target, () => startValue, endValue, duration, ease, useUnscaledTime, v => target.localScale = v);

        public static Tween LocalRotation(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false)
        {
            Quaternion? start = null;
            return Start(target, duration, ease, useUnscaledTime,
                k => target.localRotation = Quaternion.Slerp(start ??= target.localRotation, Quaternion.Euler(endValue), k));
        }

        public static Tween Alpha(Graphic target, float endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false)
        {
            float? start = null;
            return Start(target, duration, ease, useUnscaledTime, k =>
            {
                var c = target.color;
                start ??= c.a;
                c.a = start.Value + (endValue - start.Value) * k;
                target.color = c;
            });
        }

        public static Tween Alpha(CanvasGroup target, float endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false)
        {
            float? start = null;
            return Start(target, duration, ease, useUnscaledTime, k => target.alpha = (start ??= target.alpha) + (endValue - start.Value) * k);
        }

        /// <summary>Shakes a value around where it is, adding a fading offset, and takes the offset back at the end.</summary>
        static Tween Shake(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 strength, float duration, float frequency)
        {
            var offset = Vector3.zero;
            return Start(target, duration, Ease.Linear, false, k =>
            {
                var next = k >= 1 ? Vector3.zero : strength * (MathF.Sin(k * duration * frequency * 2 * MathF.PI) * (1 - k));
                set(get() - offset + next);
                offset = next;
            });
        }

        public static Tween ShakeScale(Transform target, Vector3 strength, float duration, float frequency = 10f) =>
            Shake(target, () => target.localScale, v => target.localScale = v, strength, duration, frequency);

        public static Tween ShakeCamera(Camera camera, float strengthFactor, float duration = 0.5f, float frequency = 10f)
        {
            var t = camera.transform;
            return Shake(t, () => t.localPosition, v => t.localPosition = v, Vector3.one * (strengthFactor * 0.01f), duration, frequency);
        }

        internal static void Step()
        {
            foreach (var d in TweenData.running.ToList())
            {
                if (d.done) continue;
                if (d.group != null)
                {
                    if (d.group.All(g => g.done)) d.Finish(d.group.All(g => g.completed));
                    continue;
                }
                if (d.target == null) { d.Finish(false); continue; }
                d.elapsed += d.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                float k = d.duration <= 0 ? 1 : Mathf.Clamp01(d.elapsed / d.duration);
                if (k >= 1) d.Finish(true);
                else d.apply(Eased(d.ease, k));
            }
        }
    }

    /// <summary>Runs the tweens grouped in it together and completes when all of them have.</summary>
    public struct Sequence
    {
        public enum SequenceCycleMode { Restart, Yoyo, Incremental, Rewind }
        internal TweenData data;

        public static Sequence Create(int cycles = 1, SequenceCycleMode cycleMode = SequenceCycleMode.Restart, Ease sequenceEase = Ease.Linear,
            bool useUnscaledTime = false, UpdateType updateType = default)
        {
            var d = new TweenData { group = new List<TweenData>() };
            TweenData.running.Add(d);
            return new Sequence { data = d };
        }

        public Sequence Group(Tween tween)
        {
            if (tween.data != null) data.group.Add(tween.data);
            return this;
        }

        public Sequence OnComplete(Action onComplete, bool warnIfTargetDestroyed = true)
        {
            data.onComplete += onComplete;
            return this;
        }

    }
}
