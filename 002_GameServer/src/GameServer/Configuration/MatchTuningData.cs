using dortelor.tech;

namespace GameServer.Configuration
{
    public class MatchTuningData
    {
        public hhDictionary<string, int> PointMap;
    }
}
