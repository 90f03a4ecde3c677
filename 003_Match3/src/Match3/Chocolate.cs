namespace Match3
{
    /// <summary>
    /// The spreading block: at the end of a move in which no chocolate broke, one chocolate grows
    /// into a neighbouring tile.
    /// </summary>
    public class Chocolate : SpecialBlock
    {
        public override SpecialBlockType GetBlockType()
        {
            return SpecialBlockType.Chocolate;
        }
    }
}
