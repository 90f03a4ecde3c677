/*
 * Describes one tile of a level. The base class carries an element type and a monster part type.
 * Subclasses each add one typed field for candies, special candies, special blocks or
 * collectables, and the hole tile adds nothing. Static helpers classify elements as monster parts
 * and map monster part types to colors.
 */
using System;
using UnityEngine;

namespace Match3
{
    [Serializable]
    public class LevelTile
    {
        public ElementType elementType;

        // Backwards compatibility
        public MonsterPartType monsterPartType;
        
        /// <summary>
        /// Only the three monster part elements count as monster parts here.
        /// </summary>
        public static bool IsMonsterPart(ElementType type)
        {
            return type == ElementType.MonsterPart0 || type == ElementType.MonsterPart1 || type == ElementType.MonsterPart2;
        }
        
        /// <summary>
        /// Any value outside the four named parts falls through to white, including integers cast
        /// into the enum.
        /// </summary>
        public static Color GetMonsterPartColor(MonsterPartType type)
        {
            switch (type)
            {
                case MonsterPartType.Head:
                    return Color.green;
                case MonsterPartType.Leg:
                    return Color.red;
                case MonsterPartType.Tail:
                    return Color.blue;
                case MonsterPartType.Wing:
                    return Color.yellow;
                default:
                    return Color.white;
            }
        }
    }

	[Serializable]
    public class CandyTile : LevelTile
    {
        /// <summary>
        /// The subclass's own type field sits alongside the inherited elementType; neither is
        /// derived from the other here.
        /// </summary>
        public CandyType type;
    }
    
    [Serializable]
    public class SpecialCandyTile : LevelTile
    {
        public SpecialCandyType type;
    }

    [Serializable]
    public class SpecialBlockTile : LevelTile
    {
        public SpecialBlockType type;
    }
    
    [Serializable]
    public class CollectableTile : LevelTile
    {
        public CollectableType type;
    }

    [Serializable]
    public class HoleTile : LevelTile
    {
    }
}
