using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Turns the chosen candy into a horizontally striped candy of the doctor's colour and sets it
    /// off, clearing the row.
    /// </summary>
    public class RowBombBooster : Booster
    {
        public override void Resolve(GameBoard board, GameObject selected, CandyColor color)
        {
            ResolveWithSpecial(board, selected, (x, y) => board.CreateHorizontalStripedTile(x, y, color));
        }

        public static new bool CanInteract(Skill.Config config, Tile tile, ElementType elementType)
        {
            return Booster.CanInteract(config, tile, elementType) && tile is Candy;
        }
    }
}
