using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A doctor's skill used on one chosen tile. Resolve runs it on the board with the doctor's
    /// colour; CanInteract tells which tiles the skill may target, from the skill's config.
    /// </summary>
    public abstract class Booster
    {
        public abstract void Resolve(GameBoard board, GameObject selected, CandyColor color);

        /// <summary>
        /// A tile on an overlay is a target only if the config enables that overlay; special
        /// blocks and collectables likewise, and never a block that cannot break.
        /// </summary>
        public static bool CanInteract(Skill.Config config, Tile tile, ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.Ice:
                    if (!config.enableIce)
                        return false;
                    break;

                case ElementType.Honey:
                    if (!config.enableHoney)
                        return false;
                    break;

                case ElementType.Syrup1:
                case ElementType.Syrup2:
                    if (!config.enableSyrup)
                        return false;
                    break;
            }

            if (tile is SpecialBlock)
            {
                return config.enableSpecialBlock && tile.destructable;
            }

            if (tile is Collectable)
            {
                return config.enableCollectable;
            }

            return true;
        }

        /// <summary>
        /// Explodes the chosen tile, puts the special that createSpecial makes in its cell, and
        /// sets that special off with the same explosion.
        /// </summary>
        protected static void ResolveWithSpecial(GameBoard board, GameObject selected, Func<int, int, GameObject> createSpecial)
        {
            Tile tile = selected.GetComponent<Tile>();
            int x = tile.x;
            int y = tile.y;

            board.HandleExplosionViaBooster(new List<GameObject> { selected }, () => createSpecial(x, y));
        }
    }
}
