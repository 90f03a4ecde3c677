/*
 * Rank configuration: active division names and a list of salary cap values.
 */
using System.Collections.Generic;

namespace GameServer
{
    public class RankTuningData
    {
        public List<string>  ActiveDivisions;
        public List<int>  SalaryCap;
    }
}
