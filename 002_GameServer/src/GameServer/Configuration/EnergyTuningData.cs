/*
 * Energy configuration: maximum and initial counts plus a TimeToNext value.
 */
using dortelor.tech;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class EnergyTuningData
    {
        public int MaxCount;
        public int InitialCount;
        public int TimeToNext;
    }
}
