using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Smashes the chosen cell: its tile and every overlay layer on it.
    /// </summary>
    public class LollipopBooster : Booster
    {
        public override void Resolve(GameBoard board, GameObject selected, CandyColor color)
        {
            board.HandleExplosionViaBooster(new List<GameObject> { selected }, null, false, ExplosionMode.All);
        }

        /// <summary>
        /// Besides the common rules, the cell must hold something to smash: a tile that breaks or
        /// an overlay.
        /// </summary>
        public static new bool CanInteract(Skill.Config config, Tile tile, ElementType elementType)
        {
            return Booster.CanInteract(config, tile, elementType) &&
                   (tile.destructable || elementType != ElementType.None);
        }
    }
}
