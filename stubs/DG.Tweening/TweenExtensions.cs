// Stand-in for DOTween's settings and control methods on tweens (TweenSettingsExtensions,
// TweenExtensions), which no registry serves. Settings return the tween for chaining and take
// effect before its first frame; a tween inside a sequence is driven by the sequence. Called
// members only.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>Loops restart from the start; -1 loops forever, and such a tween never completes.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t.parent == null && !t.started)
            {
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t.parent == null && !t.started)
            {
                t.SetDelay(delay);
            }
            return t;
        }

        /// <summary>The end value is taken as an offset from the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (!t.started)
            {
                t.isRelative = true;
            }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        /// <summary>Tweens from the given value to the current one; the target jumps there now.</summary>
        public static Tweener From(this Tweener t)
        {
            t.MakeFrom();
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.complete)
            {
                t.playing = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        /// <summary>Stops it for good (a sequence with its tweens); it never completes.</summary>
        public static void Kill(this Tween t)
        {
            t.Kill();
        }

        /// <summary>Back to the start values (delay included) and playing again.</summary>
        public static void Restart(this Tween t)
        {
            if (!t.active || t.parent != null)
            {
                return;
            }
            t.Rewind();
            t.playing = true;
        }

        /// <summary>True from its making (delay included) until it completes, is paused or killed.</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.playing;
        }
    }
}
