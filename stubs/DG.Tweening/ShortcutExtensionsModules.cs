// Stand-in for DOTween's shortcut methods on UI and sprite types (its UI and sprite modules),
// which no registry serves. A fade tweens the alpha alone, so From() and the colour's RGB stay
// right. Called members only.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsModules
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return Tweens.To(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Tweens.To(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }
}
