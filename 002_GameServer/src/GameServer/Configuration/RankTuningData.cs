using System.Collections.Generic;

namespace GameServer.Configuration
{
    public class RankTuningData
    {
        public List<string>  ActiveDivisions;
        public List<int>  SalaryCap;
    }
}
