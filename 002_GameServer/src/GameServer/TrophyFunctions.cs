/*
 * Derives trophy figures for a player: the current count is the Trophy currency balance, and the
 * record high is kept in trophy state. Every world threshold and required delta is 0, so
 * IsWorldLocked and IsCardLocked return false. Trophies for a match record are weighted by the
 * match tuning's point map.
 */
using dortelor.tech;
using RandomExtensions;

namespace GameServer
{
    public struct TrophyFunctions
    {
        readonly GameStateData gs;
        TuningData tuning;

        public TrophyFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static TrophyFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new TrophyFunctions(gs, tuning);
        }

        public int GetHighestTrophyCount() { return gs.Trophies.Max; }

        internal void UpdateMaxTrophyCount(CommandContext context)
        {
            var newTrophyCount = GetTrophyCount();
            // Only ever raises the stored maximum, so a drop in trophies leaves it unchanged.
            if (newTrophyCount > gs.Trophies.Max) { gs.Trophies.Max = newTrophyCount; }
        }

        /// <summary>
        /// Reads the Trophy key of the currency balance directly, so trophies rise and fall with
        /// currency grants and subtractions.
        /// </summary>
        public int GetTrophyCount() { return gs.Currency.balance[CurrencyType.Trophy.ToString()]; }
        public int GetMaxTrophyCount() { return gs.Trophies.Max; }

        public int GetCurrentWorldIndex()
        {
            // Trophies are world agnostic
            return 0;
        }

        public int GetWorldUnlockThreshold(int worldIndex)
        {
            // Locking is via # of cards, not by trophies
            return 0;
        }

        public int GetTrophyDeltaRequired(int worldIndex)
        {
            // Locking is via # of cards, not by trophies
            return 0;
        }

        public bool IsWorldLocked(int worldIndex)
        {
            return GetTrophyDeltaRequired(worldIndex) < 0;
        }

        public bool IsCardLocked(string cardId)
        {
            // Trophies are world agnostic, so rely on the division
            var cardData = this.tuning.cards.Cards[cardId];
            return this.IsWorldLocked(cardData.Division);
        }

        internal int ComputeTrophiesForRecord(MatchRecord botRecord)
        {
            int trophies = 0;

            // Each result count is multiplied by its point value; with Win 3, Draw 1 and Loss 0, a
            // record of 4 wins, 2 draws and 1 loss gives 14.
            trophies += tuning.match.PointMap[MatchResult.Win.ToString()] * botRecord.Wins;
            trophies += tuning.match.PointMap[MatchResult.Draw.ToString()] * botRecord.Draws;
            trophies += tuning.match.PointMap[MatchResult.Loss.ToString()] * botRecord.Losses;

            return trophies;
        }
    }
}
