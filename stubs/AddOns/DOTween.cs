// Stand-in for the DOTween add-on (DG.Tweening): sequences, float tweens, transform and image
// shortcuts, eases and yoyo loops, advanced each frame on scaled time; a tween dies with its target.
// Written from the game's calls, not from the add-on's source.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// The add-on defines many more eases. Only these six exist here, and Evaluate gives Unset or
    /// any unlisted value OutQuad's curve.
    /// </summary>
    public enum Ease { Unset, Linear, OutQuad, InOutSine, OutBounce, InOutElastic }
    public enum LoopType { Restart, Yoyo }
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool begun, killed, nested;

        internal abstract void Begin();
        internal abstract void Apply(float t);

        /// <summary>Moves to local time (within one loop) and applies the eased value.</summary>
        internal void Goto(float time)
        {
            if (!begun) { begun = true; Begin(); }
            float t = duration <= 0 ? 1f : Mathf.Clamp01(time / duration);
            Apply(Eases.Evaluate(ease, t));
        }
    }

    public sealed class Tweener : Tween
    {
        internal Action begin;
        internal Action<float> apply;
        internal override void Begin() => begin?.Invoke();
        internal override void Apply(float t) => apply(t);
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { Add(duration, t); return this; }
        public Sequence Join(Tween t) { Add(lastStart, t); return this; }

        void Add(float start, Tween t)
        {
            t.nested = true;
            DOTween.active.Remove(t);
            lastStart = start;
            items.Add((start, t));
            duration = Math.Max(duration, start + t.duration);
        }

        internal override void Begin() { }

        internal override void Apply(float t)
        {
            float time = t * duration;
            foreach (var (start, tween) in items)
                if (time >= start && !(tween.target is null) && tween.target) tween.Goto(time - start);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0;
            // As in the add-on, the start value is read from the getter when the tween first
            // steps, not when it is made. This tweener has no target, so only finishing or KillAll
            // ends it early.
            return Add(new Tweener { duration = duration, begin = () => from = getter(), apply = t => setter(from + (endValue - from) * t) });
        }

        internal static T Add<T>(T t) where T : Tween { active.Add(t); return t; }

        internal static void Step(float dt)
        {
            foreach (var t in active.ToList())
            {
                if (t.killed) continue;
                if (!(t.target is null) && !t.target) { t.killed = true; continue; }
                t.elapsed += dt;
                float d = Math.Max(t.duration, 1e-6f);
                bool finished = t.loops >= 0 && t.elapsed >= d * t.loops;
                float total = finished ? d * t.loops : t.elapsed;
                int cycle = (int)(total / d);
                float local = total - cycle * d;
                if (finished) { cycle = t.loops - 1; local = d; }
                if (t.loopType == LoopType.Yoyo && cycle % 2 == 1) local = d - local;
                t.Goto(local);
                if (finished) t.killed = true;
            }
            active.RemoveAll(t => t.killed);
        }

        internal static void KillAll() => active.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Add(new Tweener
            {
                target = target, duration = duration,
                begin = () => from = target.eulerAngles,
                apply = t => target.rotation = Quaternion.Euler(
                    from.x + Mathf.DeltaAngle(from.x, endValue.x) * t,
                    from.y + Mathf.DeltaAngle(from.y, endValue.y) * t,
                    from.z + Mathf.DeltaAngle(from.z, endValue.z) * t)
            });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Add(new Tweener { target = target, duration = duration, begin = () => from = target.position, apply = t => target.position = Vector3.LerpUnclamped(from, endValue, t) });
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = 0;
            return DOTween.Add(new Tweener
            {
                target = target, duration = duration,
                begin = () => from = target.color.a,
                apply = t => { var c = target.color; c.a = from + (endValue - from) * t; target.color = c; }
            });
        }
    }

    static class Eases
    {
        public static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutElastic: return Elastic(t);
                default: return -t * (t - 2);
            }
        }

        static float Bounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        static float Elastic(float t)
        {
            if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
            const float p = 0.45f, s = p / 4;
            t = t * 2 - 1;
            float wave = Mathf.Sin((t - s) * (2 * Mathf.PI) / p);
            return t < 0 ? -0.5f * Mathf.Pow(2, 10 * t) * wave : 0.5f * Mathf.Pow(2, -10 * t) * wave + 1;
        }
    }
}
