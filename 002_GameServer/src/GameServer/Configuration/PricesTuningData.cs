/*
 * Price configuration mapping string keys to float conversion rates.
 */
using dortelor.tech;

namespace GameServer
{
    public class PricesTuningData
    {
        public hhDictionary<string, float> RegularCurrencyConversion;
    }
}
