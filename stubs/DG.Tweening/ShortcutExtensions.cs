// Stand-in for DOTween's shortcut methods on Transform and RectTransform (ShortcutExtensions),
// which no registry serves. Each tween's target is the transform, for DOTween.Kill(target); the
// axis tweens (DOMoveX, DOAnchorPosY...) change only their axis. Punch and shake oscillate around
// the start value and end on it. Called members only.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random _shakeRandom = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweens.To(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Tweens.To(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Tweens.To(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweens.To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweens.To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Punches the scale towards start + punch and back, vibrato half-swings that die out;
        /// elasticity (0..1) is how far the swings go past the start on the other side.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int swings = Math.Max(1, vibrato);
            elasticity = Mathf.Clamp01(elasticity);
            return Tweens.Around(target, () => target.localScale, v => target.localScale = v, duration, f =>
            {
                float wave = (float)Math.Sin(Math.PI * swings * f);
                return punch * ((wave < 0f ? wave * elasticity : wave) * (1f - f));
            });
        }

        /// <summary>
        /// Shakes the local rotation by up to strength (Euler angles), vibrato swings; each swing's
        /// size is cut at random by up to randomness/180; with fadeOut the swings die out. Ends at
        /// the start rotation.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int swings = Math.Max(1, vibrato);
            var sizes = new float[swings];
            float cut = Mathf.Clamp01(randomness / 180f);
            for (int i = 0; i < swings; i++)
            {
                sizes[i] = 1f - cut * (float)_shakeRandom.NextDouble();
            }
            return Tweens.Around(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, f =>
            {
                if (f >= 1f)
                {
                    return Vector3.zero;
                }
                float size = sizes[Math.Min(swings - 1, (int)(f * swings))] * (fadeOut ? 1f - f : 1f);
                return strength * ((float)Math.Sin(2 * Math.PI * swings * f) * size);
            });
        }

        /// <summary>
        /// Moves the local position to endValue in numJumps arcs of jumpPower height (local up), as a
        /// sequence whose target is the transform.
        /// </summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Math.Max(1, numJumps);
            var jump = new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration,
                (a, b, f) => Vector3.LerpUnclamped(a, b, f) + Vector3.up * (jumpPower * Math.Abs((float)Math.Sin(Math.PI * jumps * f))),
                null);
            jump.ease = Ease.Linear;
            Sequence s = DOTween.Sequence().Append(jump);
            s.target = target;
            return s;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweens.To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Tweens.To(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweens.To(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweens.To(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration);
        }
    }
}
