/*
 * Match result state: a MatchRecord that starts new, plus a rewards string.
 */
namespace GameServer
{
    public class MatchResultStateData
    {
        public MatchRecord result = new MatchRecord();
        public string rewards;
    }
}
