using System.Collections.Generic;

namespace GameServer
{
    /// <summary>
    /// This holds the inputs of the match in progress, so its result can be checked against what
    /// was wagered and offered.
    /// </summary>
    public class MatchInputStateData
    {
        public readonly string                      opponentId;
        public readonly string                      matchId;
        public readonly string                      matchType;
        public readonly CurrencyDict                wager;
        public readonly Dictionary<MatchResult,int> trophyReward;
        public readonly string tournamentId;

        /// <summary>
        /// This parameterless constructor leaves every field null.
        /// </summary>
        public MatchInputStateData()
        {}

        /// <summary>
        /// A saved match in progress is read back through this constructor, since the fields are
        /// readonly.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public MatchInputStateData(string opponentId, string matchId, string matchType, string tournamentId, CurrencyDict wager, Dictionary<MatchResult, int> trophyReward = null)
        {
            this.opponentId = opponentId;
            this.matchId = matchId;
            this.matchType = matchType;
            this.wager = wager;
            this.trophyReward = trophyReward;
            this.tournamentId = tournamentId;
        }
    }
}
