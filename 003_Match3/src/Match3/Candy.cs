using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A coloured candy; lines of three or more of one colour match. Its blast reaches only
    /// itself, and collecting it counts its colour.
    /// </summary>
    public class Candy : Tile
    {
        public CandyColor color;

        public override List<GameObject> Explode()
        {
            return new List<GameObject>();
        }

        public override void ShowExplosionFx(FxPool fxPool)
        {
            PlayFx(fxPool.GetCandyExplosion(color), transform.position);
        }

        public override void UpdateGameState(GameState state)
        {
            state.AddCandy(color);
        }
    }
}
