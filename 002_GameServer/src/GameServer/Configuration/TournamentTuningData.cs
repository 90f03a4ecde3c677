/*
 * Tournament configuration read by TournamentSim: team archetypes, per-type schedules, difficulty
 * seeding and rewards, each keyed by string. The sim looks up a schedule by the entry's
 * DailyTrophyType name and takes seeding from the Easy difficulty, and each seeding result names
 * an archetype in TeamArchetypes.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using static GameServer.SimUtil;

namespace GameServer
{
    public class TournamentTuningData
    {
        
        public class Schedule
        {
            
            public int             NumTeams;
            public TimeSpan        Duration;
            public DateTime        StartTime;
            /// <summary>
            /// TournamentSim uses at most a tenth of the tournament's duration from this.
            /// </summary>
            public float           MinFirstGamePlayDelay;
            public int             NumGames;
            public bool            CapMaxGames;
            public List<Tuple<int,string>> PlaceRewards;
        }

        public class Reward
        {
            public string crateId;
            public string clientAsset;
        }

        public class Matchmaking
        {
            public List<Tuple<int,string>> Seeding;
        }
        
        public hhDictionary<string, TeamArchetype>        TeamArchetypes;
        public hhDictionary<string, Schedule>             Tournaments;
        public hhDictionary<string, Matchmaking>          Difficulty;
        public hhDictionary<string, Reward>               TournamentRewards;
    }
}
