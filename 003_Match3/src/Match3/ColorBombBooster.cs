using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Turns the chosen candy into a colour bomb of the doctor's colour and sets it off.
    /// </summary>
    public class ColorBombBooster : Booster
    {
        public override void Resolve(GameBoard board, GameObject selected, CandyColor color)
        {
            ResolveWithSpecial(board, selected, (x, y) => board.CreateColorBomb(x, y, color));
        }

        public static new bool CanInteract(Skill.Config config, Tile tile, ElementType elementType)
        {
            return Booster.CanInteract(config, tile, elementType) && tile is Candy;
        }
    }
}
