// Stand-in for DOTween's entry points (DG.Tweening.DOTween) and its update loop, which no
// registry serves. The frame loop (Engine.TweenUpdate) advances every running tween by
// Time.deltaTime, in the order they were made; tweens made during that update wait for the next
// frame. Tweens.To builds a tween on any float, Vector2, Vector3 or Color value, for the shortcut
// methods. Called members only.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Tweens.To(null, getter, setter, endValue, duration);
        }

        /// <summary>Kills the running tweens (not those inside a sequence) of a target.</summary>
        public static int Kill(object targetOrId)
        {
            return TweenManager.KillTarget(targetOrId);
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.TweenUpdate += Update;
            Engine.Cleared += _tweens.Clear;
        }

        internal static void Add(Tween t)
        {
            _tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            _tweens.Remove(t);
        }

        internal static int KillTarget(object target)
        {
            if (target == null)
            {
                return 0;
            }
            int count = 0;
            foreach (Tween t in _tweens.ToArray())
            {
                if (Equals(t.target, target))
                {
                    t.Kill();
                    count++;
                }
            }
            return count;
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in _tweens.ToArray())
            {
                t.Advance(dt);
            }
        }
    }

    // Builders of value tweens, for DOTween.To and the shortcut extensions (Transform here, and UI
    // types elsewhere): target is what DOTween.Kill(target) finds, and may be null.
    internal static class Tweens
    {
        internal static Tweener To(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            return new ValueTweener<float>(target, getter, setter, end, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        internal static Tweener To(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 end, float duration)
        {
            return new ValueTweener<Vector2>(target, getter, setter, end, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        internal static Tweener To(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
        {
            return new ValueTweener<Vector3>(target, getter, setter, end, duration, Vector3.LerpUnclamped, (a, b) => a + b);
        }

        internal static Tweener To(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color end, float duration)
        {
            return new ValueTweener<Color>(target, getter, setter, end, duration, LerpColor, AddColor);
        }

        // A Vector3 tween that moves around its start value: offset gives the displacement at a
        // fraction of the time and must be zero at 1.
        internal static Tweener Around(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            System.Func<float, Vector3> offset)
        {
            return new ValueTweener<Vector3>(target, getter, setter, Vector3.zero, duration, (a, b, f) => a + offset(f), null);
        }

        private static Color LerpColor(Color a, Color b, float f)
        {
            return new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f);
        }

        private static Color AddColor(Color a, Color b)
        {
            return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        }
    }
}
