/*
 * Trophy state holding a single integer field, Max, and nothing else.
 */
namespace GameServer
{
    public class TrophyStateData
    {
        public int Max;
    }
}
