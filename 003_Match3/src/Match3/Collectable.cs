using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// An item that falls with the candies and is collected when it reaches the bottom of its
    /// column. Explosions never remove it. Config gives how much of its kind one collected item
    /// is worth.
    /// </summary>
    public class Collectable : Tile
    {
        [Serializable]
        public struct Config
        {
            public CollectableType type;
            public int quantity;
        }

        public CollectableType type;

        protected override void OnAwake()
        {
            destructable = false;
        }

        /// <summary>
        /// Kinds named like a server currency pay that currency when collected.
        /// </summary>
        public static bool IsCurrency(CollectableType type)
        {
            switch (type)
            {
                case CollectableType.UpgradeA:
                case CollectableType.UpgradeB:
                case CollectableType.GachaToken:
                case CollectableType.Regular:
                    return true;

                default:
                    return false;
            }
        }

        public override List<GameObject> Explode()
        {
            return new List<GameObject>();
        }

        public override void UpdateGameState(GameState state)
        {
            state.AddCollectable(type);
        }
    }
}
