/*
 * Returns the object pool for each effect the board plays. Tiles ask it for a pool and play an
 * object from it; a candy, for example, asks for its colour's explosion. Per-colour lookups go
 * through ObjectPool.At, so a missing or null slot throws instead of returning null. Element and
 * special-block lookups also throw for kinds that have no pool.
 */
using System;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The board's effect pools: explosions of candies, specials, overlays and blocks, the charge
    /// particles that fly to the doctors, spawn particles and compliment texts. The per-colour
    /// arrays are indexed by CandyColor.
    /// </summary>
    public class FxPool : MonoBehaviour
    {
        /// <summary>
        /// Callers read these public pools directly; ColorBomb, for instance, plays
        /// colorBombExplosion without going through a getter.
        /// </summary>
        public ObjectPool complimentTextPool;
        public ObjectPool collectableExplosion;
        public ObjectPool spawnParticles;
        public ObjectPool horizontalStripeExplosion;
        public ObjectPool verticalStripeExplosion;
        public ObjectPool wrappedCandyExplosion;
        public ObjectPool colorBombExplosion;

        [SerializeField]
        private ObjectPool[] candyExplosions;
        [SerializeField]
        private ObjectPool[] chargeSkillEffects;

        [SerializeField]
        private ObjectPool honeyExplosion;
        [SerializeField]
        private ObjectPool iceExplosion;
        [SerializeField]
        private ObjectPool syrup1Explosion;
        [SerializeField]
        private ObjectPool syrup2Explosion;

        [SerializeField]
        private ObjectPool marshmallowExplosion;
        [SerializeField]
        private ObjectPool chocolateExplosion;
        [SerializeField]
        private ObjectPool unbreakableExplosion;

        public ObjectPool GetCandyExplosion(CandyColor color)
        {
            // The colour's enum value is the index, so the array order set in the inspector must
            // follow CandyColor: a colour whose value is 2 gets candyExplosions[2].
            return ObjectPool.At(candyExplosions, (int)color, color);
        }

        public ObjectPool GetChargeSkillEffects(CandyColor color)
        {
            return ObjectPool.At(chargeSkillEffects, (int)color, color);
        }

        public ObjectPool GetStripeExplosion(StripeDirection direction)
        {
            // Any direction other than Horizontal gets the vertical pool.
            return direction == StripeDirection.Horizontal ? horizontalStripeExplosion : verticalStripeExplosion;
        }

        public ObjectPool GetElementExplosion(ElementType type)
        {
            switch (type)
            {
                case ElementType.Honey:
                    return honeyExplosion;
                case ElementType.Ice:
                    return iceExplosion;
                case ElementType.Syrup1:
                    return syrup1Explosion;
                case ElementType.Syrup2:
                    return syrup2Explosion;
                default:
                    // ElementType.None and every kind not listed above throw, so an overlay lookup
                    // must skip cells without one of these four overlays.
                    throw new ArgumentOutOfRangeException("type", type, "No explosion for this element.");
            }
        }

        public ObjectPool GetSpecialBlockExplosion(SpecialBlockType type)
        {
            switch (type)
            {
                case SpecialBlockType.Marshmallow:
                    return marshmallowExplosion;
                case SpecialBlockType.Chocolate:
                    return chocolateExplosion;
                case SpecialBlockType.Unbreakable:
                    return unbreakableExplosion;
                default:
                    // Every block type other than these three throws instead of returning null.
                    throw new ArgumentOutOfRangeException("type", type, "No explosion for this special block.");
            }
        }
    }
}
