/*
 * Collects the tiles in the whole row or column of this candy's current cell as its blast. Explode
 * finds that cell from the board's tile list through TryGetCell, so a candy that is falling uses
 * its new cell, and AddTileAt leaves out empty cells, the candy itself and turned-off tiles. A tap
 * passes the board's preview of the blast to the caller, and the effect calls Candy's own effect
 * before the stripe effect for its direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A candy that clears its whole row (horizontal stripes) or column (vertical stripes) when it
    /// goes off; a tap fires it.
    /// </summary>
    public class StripedCandy : Candy
    {
        public StripeDirection direction;

        public override List<GameObject> Explode()
        {
            List<GameObject> result = new List<GameObject>();

            int col, row;
            // A candy that is no longer in the board's list reaches nothing and returns the empty
            // list.
            if (!TryGetCell(out col, out row))
            {
                return result;
            }

            if (direction == StripeDirection.Horizontal)
            {
                // On a board 9 wide, a horizontal candy in row 4 visits columns 0 to 8 of that row
                // and returns at most 8 tiles, since it skips itself.
                for (int c = 0; c < board.level.width; c++)
                {
                    AddTileAt(result, c, row);
                }
            }
            else
            {
                // Any direction other than Horizontal clears the column.
                for (int r = 0; r < board.level.height; r++)
                {
                    AddTileAt(result, col, r);
                }
            }

            return result;
        }

        public override void OnTapped(GameBoard board, Action<List<GameObject>> onResolved)
        {
            ResolveBlast(board, onResolved);
        }

        public override void ShowExplosionFx(FxPool fxPool)
        {
            base.ShowExplosionFx(fxPool);
            PlayFx(fxPool.GetStripeExplosion(direction), transform.position);
            Singleton<AudioManager>.Instance.Events.gameplaySFX.gemDestroyRow.Play();
        }
    }
}
