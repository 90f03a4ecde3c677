/*
 * An immutable pair of integer x and y coordinates, set only through the constructor.
 */
namespace Match3
{
    public struct TileDef 
    {
        public readonly int x;
        public readonly int y;

        public TileDef(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
