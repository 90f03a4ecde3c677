/*
 * Tracks a queue for each crate type plus progress toward a mission crate target; Create builds
 * one empty queue for every crate type in crate tuning and a fresh mission crate state.
 */
using dortelor.tech;
using System;
using System.Collections.Generic;

namespace GameServer
{
    public class CrateStateData
    {
        public hhDictionary<string, Crates> CrateQueues;
        public class Crates
        {
            public List<string> crates = new List<string>();
            public int openedCrateCount = 0;

            public DateTime prevTime { get; set; }
        }

        public MissionCrateState MissionCrate;
        public class MissionCrateState
        {
            public int Progress = 0;
            public int Target = 100;
        }

        public void Create(CommandContext context)
        {
            CrateQueues = new hhDictionary<string, Crates>();
            foreach (KeyValuePair<string, CrateTuningData.CrateType> kvp in context.tuning.crates.CrateTypes)
            {
                Crates c = new Crates();
                // Backdating by the type's wait time means the first wait already counts as
                // elapsed when the queue is created.
                c.prevTime = ServerTime.UtcNow - kvp.Value.WaitTime;
                CrateQueues.Add(kvp.Key, c);
            }

            MissionCrate = new MissionCrateState();
        }
    }
}
