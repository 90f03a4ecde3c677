/*
 * Puzzle state: the unlocked level, plus the inputs and results of one puzzle play. Inputs are
 * fixed at construction, and the result constructor wraps each non-null reward collection in a new
 * CurrencyDict or List, leaving null ones null.
 */
using System.Collections.Generic;

namespace GameServer
{
    public class PuzzleStateData
    {
        public PuzzleInputStateData  puzzleInput;
        public PuzzleResultStateData puzzleResult;
        public int                   unlockedLevel = 1; //NOTE: what's calling this 1-based index even after make a lot of 0-based things
    }

    public class PuzzleInputStateData
    {
        public readonly int            levelNum;
        public readonly List<string>   doctorIds;

        public PuzzleInputStateData(int levelNum, List<string> doctorIds)
        {
            this.levelNum   = levelNum;
            this.doctorIds  = doctorIds;
        }
    }

    public class PuzzleResultStateData
    {
        /// <summary>
        /// Stored as given, unlike the reward collections below.
        /// </summary>
        public readonly PuzzleResultDetailed puzzleResultDetailed; 

        public readonly int          remainingMoves;
        public CurrencyDict collectionRewards;
        public CurrencyDict          completionBonusRewards;
        public List<RewardItem>      lootRewards;

        public PuzzleResultStateData(PuzzleResultDetailed puzzleResultDetailed, int remainingMoves, CurrencyDict collectionRewards, CurrencyDict completionBonusRewards, List<RewardItem> lootRewards)
        {
            this.puzzleResultDetailed = puzzleResultDetailed;
            this.remainingMoves       = remainingMoves;
            if (collectionRewards != null)
            {
                this.collectionRewards = new CurrencyDict(collectionRewards);
            }

            if (completionBonusRewards != null)
            {
                this.completionBonusRewards = new CurrencyDict(completionBonusRewards);
            }

            if (lootRewards != null)
            {
                // The new list holds the same RewardItem objects, but adding to or removing from
                // the caller's list afterwards does not change this one.
                this.lootRewards = new List<RewardItem>(lootRewards);
            }
        }
    }
}
