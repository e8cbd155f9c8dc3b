// Stand-in for DOTween (Demigiant, DG.Tweening): tweens of transforms, images and values that really run each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, OutBounce, OutElastic }

    public enum RotateMode { Fast }

    /// <summary>
    /// A running tween. It waits its delay, then reads its start value, moves to the end value over its
    /// duration (scaled time) and calls OnComplete once. A tween whose target object is destroyed stops silently.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float elapsed;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool alive = true;

        private protected Tween(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            TweenRunner.Add(this);
        }

        /// <summary>Advances by dt seconds; false once finished or killed.</summary>
        internal bool Step(float dt)
        {
            if (!alive) return false;
            if (target is Object o && !o) return alive = false;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return true;
                dt = -delay;
            }
            apply ??= begin();
            elapsed += dt;
            float f = duration <= 0 ? 1f : Math.Min(1f, elapsed / duration);
            apply(Evaluate(ease, f));
            if (f < 1f) return true;
            alive = false;
            onComplete?.Invoke();
            return false;
        }

        /// <summary>Stops the tween; with complete it first jumps to its end value and calls OnComplete.</summary>
        internal void Kill(bool complete)
        {
            alive = false;
            if (!complete) return;
            apply ??= begin();
            apply(1f);
            onComplete?.Invoke();
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutBounce:
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1 / d) return n * t * t;
                    if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                    if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                    t -= 2.625f / d;
                    return n * t * t + 0.984375f;
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public sealed class Tweener : Tween
    {
        /// <param name="begin">Called when the tween starts (after its delay): reads the start value and returns the setter for an eased 0..1 progress.</param>
        internal Tweener(object target, float duration, Func<Action<float>> begin) : base(target, duration, begin) { }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new Tweener(null, duration, () =>
            {
                float from = getter();
                return t => setter(from + (endValue - from) * t);
            });

        /// <summary>Stops every tween without completing it; returns how many were running.</summary>
        public static int KillAll() => TweenRunner.KillAll();
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            new Tweener(target, duration, () =>
            {
                Vector3 from = get(), to = end(from);
                return t => set(from + (to - from) * t);
            });

        // Single-axis moves touch only their axis (0 = x, 1 = y), so an X and a Y tween can run on one transform together.
        static Tweener Axis(Transform target, float duration, bool local, int axis, float endValue) =>
            new Tweener(target, duration, () =>
            {
                Vector3 p = local ? target.localPosition : target.position;
                float from = axis == 0 ? p.x : p.y;
                return t =>
                {
                    Vector3 q = local ? target.localPosition : target.position;
                    float v = from + (endValue - from) * t;
                    if (axis == 0) q.x = v; else q.y = v;
                    if (local) target.localPosition = q; else target.position = q;
                };
            });

        /// <summary>Stops the tweens whose target is this component, completing them first when asked; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, duration, () => target.position, v => target.position = v, _ => endValue);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) => Axis(target, duration, false, 0, endValue);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) => Axis(target, duration, false, 1, endValue);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) => Axis(target, duration, true, 1, endValue);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, duration, () => target.localScale, v => target.localScale = v, _ => endValue);

        /// <summary>Rotates to the given euler angles, each axis the short way round.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Vector(target, duration, () => target.eulerAngles, v => target.eulerAngles = v, from => from + new Vector3(
                Shortest(from.x, endValue.x), Shortest(from.y, endValue.y), Shortest(from.z, endValue.z)));

        static float Shortest(float from, float to) => ((to - from) % 360 + 540) % 360 - 180;

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return new Tweener(target, duration, () =>
            {
                float from = target.fillAmount;
                return t => target.fillAmount = from + (endValue - from) * t;
            });
        }
    }

    /// <summary>Hidden object whose Update advances every tween by the frame's scaled delta time.</summary>
    sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
            if (instance) return;
            var go = new GameObject("[DOTween]");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<TweenRunner>();
        }

        internal static int KillAll()
        {
            int n = 0;
            foreach (var t in tweens)
                if (t.alive) { t.alive = false; n++; }
            tweens.Clear();
            return n;
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.alive && t.target == target) { t.Kill(complete); n++; }
            return n;
        }

        void Update()
        {
            foreach (var t in tweens.ToArray())
                if (!t.Step(Time.deltaTime)) tweens.Remove(t);
        }
    }
}
