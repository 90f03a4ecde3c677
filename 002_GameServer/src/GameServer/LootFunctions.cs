/*
 * Wraps game state and tuning so rewards can be drawn from the loot pools in puzzle tuning.
 */
using GameServer.Util;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace GameServer
{
    public struct LootFunctions
    {
        GameStateData gs;
        TuningData tuning;

        public LootFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static LootFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new LootFunctions(gs, tuning);
        }

        public List<RewardItem> DoLootDraw(CommandContext context, string lootDrawId)
        {
            var rv = new List<RewardItem>();
            // The count is fixed at 1, so the named pool resolves exactly once and receives 1 as
            // its count; its results are appended to rv, which is then returned.
            var it = new Tuple<string, int>(lootDrawId, 1);
            var thingId = it.Item1;
            var count = it.Item2;
            for (int c = 0; c < count; c++)
            {
                tuning.puzzles.LootPools[thingId].Resolve(gs, context, count, ref rv);
            }
            return rv;
        }
    }
}
