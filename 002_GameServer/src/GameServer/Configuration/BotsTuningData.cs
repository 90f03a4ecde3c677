/*
 * Configuration holding the bot name list that TournamentSim shuffles to name simulated teams.
 */
using dortelor.tech;
using System.Collections.Generic;

namespace GameServer
{
    public class BotsTuningData
    {
        public List<string> DynamicBotNames;
    }
}
