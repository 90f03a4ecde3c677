/*
 * Per-player tournament state: entries keyed by tournament id, the active id, and a last-viewed
 * snapshot. The time queries treat a null or empty id as ActiveTournamentId and fall back to
 * sentinel values when no entry matches. IsComplete and HasCompletedTournaments build on
 * GetTimeRemaining, which reads ServerTime.UtcNow and so follows any offset or frozen time.
 */
using System;
using Newtonsoft.Json.Linq;
using dortelor.tech;

namespace GameServer
{
    public class TournamentStateData
    {
        public string ActiveTournamentId;

        public string LastViewedTournamentId;
        public DateTime LastViewedTournamentTime;
        public MatchRecord LastViewedTournamentRecord;
        
        public hhDictionary<string, TournamentEntry> tournaments = new hhDictionary<string, TournamentEntry>();

        /// <summary>
        /// TournamentSim uses each value's name as a key into the tuning's Tournaments map; Count
        /// comes after the tournament types in the list.
        /// </summary>
        public enum DailyTrophyType
        {
            Regular = 0,
            Beginner,
            SpecialEdition,
            Golden,

            Count
        }

        public class TournamentEntry
        {
            public string tuningId;
            /// <summary>
            /// Holds the serialized hhRandom.WHState that TournamentSim restores before simulating.
            /// </summary>
            public JObject randomSeed;
            public TournamentStateData.DailyTrophyType dailyTrophyType;
            public DateTime StartTime;
            public TimeSpan Duration;
            public DateTime EndTime;
            public MatchRecord userRecord;

            public TournamentEntry()
            {
            }

            internal TournamentEntry(JObject randomSeed)
            {
                this.randomSeed = randomSeed;
            }
        }

        public DateTime GetEndTime(string tournamentId = null)
        {
            if (string.IsNullOrEmpty(tournamentId))
            {
                tournamentId = ActiveTournamentId;
            }

            if (tournamentId != null && tournaments.ContainsKey(tournamentId))
            {
                return tournaments[tournamentId].EndTime;
            }
            // Returns DateTime.MinValue rather than throwing when no entry matches.
            return DateTime.MinValue;
        }

        public DateTime GetStartTime(string tournamentId = null)
        {
            if (string.IsNullOrEmpty(tournamentId))
            {
                tournamentId = ActiveTournamentId;
            }

            if (tournamentId != null && tournaments.ContainsKey(tournamentId))
            {
                return tournaments[tournamentId].StartTime;
            }
            return DateTime.MinValue;
        }

        public TimeSpan GetTimeRemaining(string tournamentId = null)
        {
            if (string.IsNullOrEmpty(tournamentId))
            {
                tournamentId = ActiveTournamentId;
            }

            if (tournamentId != null && tournaments.ContainsKey(tournamentId))
            {
                return tournaments[tournamentId].EndTime - ServerTime.UtcNow;
            }
            // A single negative tick makes an unknown or missing tournament read as complete in
            // IsComplete.
            return TimeSpan.FromTicks(-1);
        }

        public bool IsComplete(string tournamentId = null)
        {
            // An EndTime exactly equal to now gives zero ticks, which does not yet count as
            // complete.
            return GetTimeRemaining(tournamentId).Ticks < 0;
        }

        public bool HasCompletedTournaments()
        {
            foreach (var item in tournaments)
            {
                if (IsComplete(item.Key))
                {
                    return true;
                }
            }
            return false; 
        }
    }
}
