using System;
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// What the current game has scored and collected so far; the level's goals read it to decide
    /// completion. Reset gives every kind a count of zero, so the goals can read any kind.
    /// </summary>
    public class GameState
    {
        public int score;
        public Dictionary<CandyColor, int> collectedCandies = new Dictionary<CandyColor, int>();
        public Dictionary<ElementType, int> collectedElements = new Dictionary<ElementType, int>();
        public Dictionary<SpecialBlockType, int> collectedSpecialBlocks = new Dictionary<SpecialBlockType, int>();
        public Dictionary<CollectableType, int> collectedCollectables = new Dictionary<CollectableType, int>();
        public bool destroyedAllChocolates;

        public GameState()
        {
            Reset();
        }

        public void Reset()
        {
            score = 0;
            destroyedAllChocolates = false;
            Clear(collectedCandies);
            Clear(collectedElements);
            Clear(collectedSpecialBlocks);
            Clear(collectedCollectables);
        }

        public void AddCandy(CandyColor color)
        {
            collectedCandies[color] += 1;
        }

        public void AddElement(ElementType type)
        {
            collectedElements[type] += 1;
        }

        public void AddSpecialBlock(SpecialBlockType type)
        {
            collectedSpecialBlocks[type] += 1;
        }

        public void AddCollectable(CollectableType type)
        {
            collectedCollectables[type] += 1;
        }

        private static void Clear<T>(Dictionary<T, int> counts)
        {
            foreach (T kind in Enum.GetValues(typeof(T)))
            {
                counts[kind] = 0;
            }
        }
    }
}
