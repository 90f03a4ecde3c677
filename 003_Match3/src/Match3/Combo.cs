namespace Match3
{
    /// <summary>
    /// Two neighbouring tiles whose swap sets both off together, whether or not they make a line.
    /// </summary>
    public class Combo
    {
        public readonly Tile first;
        public readonly Tile second;

        public Combo(Tile first, Tile second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
