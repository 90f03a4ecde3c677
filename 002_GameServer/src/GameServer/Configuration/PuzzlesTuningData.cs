/*
 * Puzzle configuration and loot resolution. Each puzzle names a cost, first-win rewards and string
 * ids for a remaining-moves bonus and two loot pools, and loot pools are kept in LootPools keyed
 * by id. LootPool.Resolve makes weighted draws and follows SubPoolId links through LootPools until
 * it reaches plain reward items, which it appends to the caller's list.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using RandomExtensions;

namespace GameServer
{
    public class PuzzlesTuningData
    {
        public int                                          MaxLevel;
        public List<PuzzleData>                             Puzzles;
        public Dictionary<string, RemainingMovesBonuses>    RemainingMovesBonuses;
        public Dictionary<string, LootPool>                 LootPools;
        public Dictionary<string,List<Tuple<string, int>>>  LootDraws;
    }

    public class RemainingMovesBonuses
    {
        public CurrencyDict Bonuses;
        public float        CollectableScaler;
    }

    public class PuzzleReward
    {
        public CurrencyDict             Currency;
        public List<Tuple<string, int>> Doctors; //can get multiple doctors
    }

    public class PuzzleData
    {
        public CurrencyDict      Cost;
        public List<RewardItem>  FirstWinRewards;
        public string            RemainingMovesBonusId;
        public string            BlockedLossLootPoolId;
        public string            DefaultLootPoolId;
    }

    //base for most rewards (explicit quantities)
    public class RewardItem
    {
        public CurrencyDict             Currency;
        public List<Tuple<string, int>> Doctors; //can get multiple doctors
    }
    
    //a more generalized reward item (can either be direct reward or pointer to a different lootpool for quantity style)
    public class LootPoolItem : RewardItem
    {
        public string SubPoolId;
    }

    public class LootPool
    {
        public List<Tuple<int, int>>  Weights;
        public List<LootPoolItem>     Items;
        
        /// <summary>
        /// Appends one RewardItem per draw to rewardItems, which must already exist; gs is only
        /// passed on to nested calls. Example: count 2, landing on one plain item and one SubPoolId
        /// item, adds the plain item plus one item resolved from the named pool.
        /// </summary>
        public void Resolve(GameStateData gs, CommandContext context, int count, ref List<RewardItem> rewardItems)
        {
            // Each value returned here is used as an index into Items, so every value it can
            // return must be a valid Items index.
            var results = context.r.DiscretePDF(Weights, count);
            foreach (int result in results)
            {
                var item = Items[result];

                if (!string.IsNullOrEmpty(item.SubPoolId))
                {
                    // A SubPoolId missing from LootPools throws KeyNotFoundException; a pool that
                    // is found gets exactly one draw, whatever count this call had.
                    var pool = context.tuning.puzzles.LootPools[item.SubPoolId];
                    pool.Resolve(gs, context, 1, ref rewardItems);
                }
                else
                {
                    rewardItems.Add(item);
                }
            }
        }
    }

    public class LootDraw
    {
        public List<Tuple<string, int>> Draws;
    }
}
