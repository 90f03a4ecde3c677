/*
 * Collects the tiles in the three-by-three square around this candy's current cell as its blast.
 * Its cell comes from the board's tile list, and AddTileAt drops off-board cells, empty cells, the
 * candy itself and turned-off tiles. A tap passes the board's preview of the blast to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A candy that clears the eight cells around it when it goes off; a tap fires it.
    /// </summary>
    public class WrappedCandy : Candy
    {
        public override List<GameObject> Explode()
        {
            List<GameObject> result = new List<GameObject>();

            int col, row;
            // A candy that is no longer in the board's list reaches nothing.
            if (!TryGetCell(out col, out row))
            {
                return result;
            }

            // At column 0, row 0 the loops visit columns and rows -1 to 1, and only (1,0), (0,1)
            // and (1,1) can come back.
            for (int r = row - 1; r <= row + 1; r++)
            {
                for (int c = col - 1; c <= col + 1; c++)
                {
                    AddTileAt(result, c, r);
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
            PlayFx(fxPool.wrappedCandyExplosion, transform.position);
            Singleton<AudioManager>.Instance.Events.gameplaySFX.gemDestroyBomb.Play();
        }
    }
}
