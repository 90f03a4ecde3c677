using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A coloured bomb that is no candy itself (it never matches): when it goes off it reaches
    /// every candy of its colour on the board. A tap or a swap with a candy fires it.
    /// </summary>
    public class ColorBomb : Tile
    {
        public CandyColor color;

        public override List<GameObject> Explode()
        {
            List<GameObject> result = new List<GameObject>();

            int col, row;
            if (!TryGetCell(out col, out row))
            {
                return result;
            }

            foreach (GameObject tile in board.Tiles)
            {
                if (tile == null || tile == gameObject || !tile.activeSelf)
                {
                    continue;
                }

                Candy candy = tile.GetComponent<Candy>();
                if (candy != null && candy.color == color)
                {
                    result.Add(tile);
                }
            }

            return result;
        }

        public override void OnTapped(GameBoard board, Action<List<GameObject>> onResolved)
        {
            EventManager.Raise(new ColorBombTappedEvent());
            ResolveBlast(board, onResolved);
        }

        public override void ShowExplosionFx(FxPool fxPool)
        {
            PlayFx(fxPool.colorBombExplosion, transform.position);
            Singleton<AudioManager>.Instance.Events.gameplaySFX.gemRainbowUse.Play();
        }
    }
}
