/*
 * Match configuration mapping string keys to integer point values.
 */
using dortelor.tech;

namespace GameServer
{
    public class MatchTuningData
    {
        public hhDictionary<string, int> PointMap;
    }
}
