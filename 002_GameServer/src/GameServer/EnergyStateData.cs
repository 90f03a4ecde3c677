/*
 * Energy state storing one timestamp, set to ServerTime.UtcNowTicks when Create runs.
 */
namespace GameServer
{
    public class EnergyStateData
    {
        [Newtonsoft.Json.JsonProperty] internal long TimeStamp;

        internal void Create(CommandContext context)
        {
            TimeStamp = ServerTime.UtcNowTicks;
        }
    }
}
