/*
 * Answers puzzle questions for a player by combining saved puzzle progress with per-level puzzle
 * tuning. Every level lookup goes through GetPuzzleData, so cost, first-win rewards, loot pool ids
 * and move bonuses all come from the same tuning entry. Affordability is checked through
 * CurrencyFunctions, and blocked-loss rewards come from a loot draw. The remaining methods inspect
 * the stored puzzle result to tell whether rewards or loot boxes are still waiting to be handled.
 */
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    public struct PuzzleFunctions
    {
        GameStateData gs;
        TuningData tuning;

        public PuzzleFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static PuzzleFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new PuzzleFunctions(gs, tuning);
        }

        public int GetNextLevel() { return gs.Puzzle.unlockedLevel; }
        public int GetMaxLevel() { return tuning.puzzles.MaxLevel; }
        public int GetCurrentlyPlayingLevel() { return gs.Puzzle.puzzleInput.levelNum; }
        public PuzzleResultStateData GetPuzzleResultStateData() { return gs.Puzzle.puzzleResult; }

        internal PuzzleData GetPuzzleData(int levelNum)
        {
            var puzzleData = tuning.puzzles.Puzzles[levelNum];
            return puzzleData;
        }

        internal CurrencyDict GetCost(int levelNum)
        {
            return GetPuzzleData(levelNum).Cost;
        }

        public bool GetCanAfford(int levelNum)
        {
            var cFn = CurrencyFunctions.Create(gs, tuning);
            var cost = GetCost(levelNum);
            return cFn.CanAfford(cost);
        }

        internal List<RewardItem> GetFirstWinRewards(int levelNum)
        {
            return GetPuzzleData(levelNum).FirstWinRewards;
        }

        internal List<RewardItem> GetBlockedLossRewards(CommandContext context, int level)
        {
            var puzzleData = GetPuzzleData(level);
            // Each call runs a new draw from the level's blocked-loss pool through LootFunctions
            // instead of reading stored results.
            var rewards = LootFunctions.Create(gs, tuning).DoLootDraw(context, puzzleData.BlockedLossLootPoolId);
            return rewards;
        }

        internal string GetDefaultLootPoolId(int levelNum)
        {
            return GetPuzzleData(levelNum).DefaultLootPoolId;
        }

        public CurrencyDict GetRemainingMovesBonusRewards(int level, int moves)
        {
            var puzzleData = GetPuzzleData(level);
            var defaultBonuses = tuning.puzzles.RemainingMovesBonuses[puzzleData.RemainingMovesBonusId];
            var bonuses = defaultBonuses.Bonuses;
            var rewards = new CurrencyDict();
            // Each per-move bonus is multiplied by the moves left; a currency with bonus 5 and 3
            // remaining moves yields 15, and 0 moves yields 0 for every listed currency.
            foreach (var k in bonuses.Keys)
            {
                rewards[k] = moves * bonuses[k];
            }
            return rewards;
        }

        public bool HasUnclaimedPuzzleRewards()
        {
            if (gs.Puzzle.puzzleResult == null) { return false; }

            // Either reward list counts as unclaimed simply by being non-null, even if it is
            // empty.
            return gs.Puzzle.puzzleResult.collectionRewards != null ||
                gs.Puzzle.puzzleResult.completionBonusRewards != null;
        }

        public bool HasUnopenedLootBoxes()
        {
            if (gs.Puzzle.puzzleResult == null) { return false; }
            if (gs.Puzzle.puzzleResult.lootRewards == null) { return false; }
            return gs.Puzzle.puzzleResult.lootRewards.Count > 0;
        }

        public int GetRequiredLootBoxOpenings()
        {
            var puzzleResult = gs.Puzzle.puzzleResult;
            // A missing result or loot list means 0 openings, which matches HasUnopenedLootBoxes
            // returning false.
            if (puzzleResult != null &&
                puzzleResult.lootRewards != null)
            {
                return puzzleResult.lootRewards.Count;
            }
            return 0;
        }
    }
}
