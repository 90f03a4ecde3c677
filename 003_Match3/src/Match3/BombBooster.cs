/*
 * Clears a 3x3 square around a chosen tile in one booster explosion.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Blows up the chosen tile and the eight around it.
    /// </summary>
    public class BombBooster : Booster
    {
        public override void Resolve(GameBoard board, GameObject selected, CandyColor color)
        {
            Tile tile = selected.GetComponent<Tile>();

            List<GameObject> area = new List<GameObject>();
            // Scans rows y-1 to y+1 and columns x-1 to x+1, centre included. Cells for which
            // GetTile returns null are skipped, so the list holds at most nine tiles.
            for (int y = tile.y - 1; y <= tile.y + 1; y++)
            {
                for (int x = tile.x - 1; x <= tile.x + 1; x++)
                {
                    GameObject neighbour = board.GetTile(x, y);
                    if (neighbour != null)
                    {
                        area.Add(neighbour);
                    }
                }
            }

            // Passes null where ResolveWithSpecial passes a special factory.
            board.HandleExplosionViaBooster(area, null);
        }
    }
}
