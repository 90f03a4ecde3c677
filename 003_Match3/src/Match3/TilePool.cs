/*
 * Gives the board the pool for each kind of tile it places. The colour and collectable lookups
 * index serialized arrays by the enum's integer value and pass the enum to ObjectPool.At along
 * with the index. The CandyType lookup turns the type into a colour, and the special blocks are
 * chosen by a switch, so a block type with no case is refused.
 */
using System;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The board's tile pools, one ObjectPool per prefab: board background and markers, cell
    /// overlays, and the tiles themselves by kind and colour. The per-colour arrays are indexed by
    /// CandyColor, the collectable array by CollectableType.
    /// </summary>
    public class TilePool : MonoBehaviour
    {
        /// <summary>
        /// Pools for the board's background, border, exit marker and mask cells.
        /// </summary>
        public ObjectPool darkBgTilePool;
        public ObjectPool lightBgTilePool;
        public ObjectPool borderBgTilePool;
        public ObjectPool bottomExitTilePool;
        public ObjectPool maskTilePool;

        /// <summary>
        /// Pools for the overlays that sit on cells under or around the tiles.
        /// </summary>
        public ObjectPool honeyPool;
        public ObjectPool icePool;
        public ObjectPool syrup1Pool;
        public ObjectPool syrup2Pool;
        public ObjectPool monsterpart0Pool;
        public ObjectPool monsterpart1Pool;
        public ObjectPool monsterpart2Pool;

        public ObjectPool chocolatePool;
        /// <summary>
        /// Marshmallow and unbreakable pools are private and reached only through
        /// GetSpecialBlockPool, while the chocolate pool is public as well.
        /// </summary>
        [SerializeField]
        private ObjectPool marshmallowPool;
        [SerializeField]
        private ObjectPool unbreakablePool;

        /// <summary>
        /// Entry i of each per-colour array must be the pool for the CandyColor whose integer value
        /// is i, so the arrays have to follow the enum's order.
        /// </summary>
        [SerializeField]
        private ObjectPool[] candyPools;
        [SerializeField]
        private ObjectPool[] horizontalStripedCandyPools;
        [SerializeField]
        private ObjectPool[] verticalStripedCandyPools;
        [SerializeField]
        private ObjectPool[] wrappedCandyPools;
        [SerializeField]
        private ObjectPool[] colorBombPools;
        /// <summary>
        /// Indexed by CollectableType's integer value in the same way.
        /// </summary>
        [SerializeField]
        private ObjectPool[] collectablePools;

        public ObjectPool GetCandyPool(CandyColor color)
        {
            return ObjectPool.At(candyPools, (int)color, color);
        }

        /// <summary>
        /// CandyType lists the six colours in CandyColor's order; RandomCandy has no pool of its
        /// own.
        /// </summary>
        public ObjectPool GetCandyPool(CandyType type)
        {
            // RandomCandy is refused before the cast because it names no colour.
            if (type == CandyType.RandomCandy)
            {
                throw new ArgumentException("RandomCandy has no pool; pick a colour first.", "type");
            }

            // The cast goes through int, so CandyType value 2 becomes CandyColor value 2; this
            // holds only while both enums list the colours in the same order.
            return GetCandyPool((CandyColor)(int)type);
        }

        public ObjectPool GetStripedCandyPool(StripeDirection direction, CandyColor color)
        {
            // Any direction other than Horizontal reads the vertical array.
            return direction == StripeDirection.Horizontal
                ? ObjectPool.At(horizontalStripedCandyPools, (int)color, color)
                : ObjectPool.At(verticalStripedCandyPools, (int)color, color);
        }

        public ObjectPool GetWrappedCandyPool(CandyColor color)
        {
            return ObjectPool.At(wrappedCandyPools, (int)color, color);
        }

        public ObjectPool GetColorBombPool(CandyColor color)
        {
            return ObjectPool.At(colorBombPools, (int)color, color);
        }

        public ObjectPool GetSpecialBlockPool(SpecialBlockType type)
        {
            switch (type)
            {
                case SpecialBlockType.Marshmallow:
                    return marshmallowPool;
                case SpecialBlockType.Chocolate:
                    return chocolatePool;
                case SpecialBlockType.Unbreakable:
                    return unbreakablePool;
                // Any other SpecialBlockType throws, with the value carried in the exception.
                default:
                    throw new ArgumentOutOfRangeException("type", type, "No pool for this special block.");
            }
        }

        public ObjectPool GetCollectablePool(CollectableType type)
        {
            return ObjectPool.At(collectablePools, (int)type, type);
        }
    }
}
