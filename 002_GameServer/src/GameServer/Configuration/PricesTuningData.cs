using dortelor.tech;

namespace GameServer.Configuration
{
    public class PricesTuningData
    {
        public hhDictionary<string, float> RegularCurrencyConversion;
    }
}
