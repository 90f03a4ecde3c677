namespace Match3
{
    /// <summary>
    /// Decides whether swapping two tiles is a combo: two special candies (striped, wrapped or
    /// colour bomb) side by side, or a colour bomb with any candy.
    /// </summary>
    public class ComboDetector
    {
        public Combo GetCombo(Tile first, Tile second)
        {
            if (first == null || second == null)
            {
                return null;
            }

            if (IsSpecial(first) && IsSpecial(second))
            {
                return new Combo(first, second);
            }

            if ((first is ColorBomb && second is Candy) || (second is ColorBomb && first is Candy))
            {
                return new Combo(first, second);
            }

            return null;
        }

        private static bool IsSpecial(Tile tile)
        {
            return tile is StripedCandy || tile is WrappedCandy || tile is ColorBomb;
        }
    }
}
