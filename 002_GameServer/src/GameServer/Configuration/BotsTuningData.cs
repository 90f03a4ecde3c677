using dortelor.tech;
using System.Collections.Generic;

namespace GameServer.Configuration
{
    public class BotsTuningData
    {
        public List<string> DynamicBotNames;
    }
}
