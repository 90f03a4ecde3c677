using System;

namespace Match3
{
    /// <summary>
    /// One kind of collectable a level may drop: at most maxCount of them in the whole level, each
    /// new tile at the top a spawnChance-in-99 candidate once one is already on the board.
    /// </summary>
    [Serializable]
    public class CollectableSpawn
    {
        public CollectableType type;
        public int maxCount;
        public float spawnChance;
    }
}
