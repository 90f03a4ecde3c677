/*
 * Reads a player's weekly tournament state and tournament tuning to answer timing, viewing,
 * standings and reward questions. Time queries pass the optional tournament id on to the weekly
 * tournament state. Standings default a null or empty id to the active tournament and are computed
 * by TournamentSim. Rank rewards come from each tournament's place reward list in tuning.
 */
using System;
using dortelor.tech;

namespace GameServer
{
    public struct TournamentFunctions
    {
        GameStateData gs;
        TuningData tuning;

        public TournamentFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static TournamentFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new TournamentFunctions(gs, tuning);
        }

        public DateTime GetStartTime(string tournamentId = null) { return gs.WeeklyTournament.GetStartTime(tournamentId); }
        public DateTime GetEndTime(string tournamentId = null) { return gs.WeeklyTournament.GetEndTime(tournamentId); }
        public TimeSpan GetTimeRemaining(string tournamentId = null) { return gs.WeeklyTournament.GetTimeRemaining(tournamentId); }

        public bool IsComplete(string tournamentId = null)
        {
            // Only a strictly negative remaining time counts as complete, so a tournament with
            // exactly zero ticks left is still running.
            return GetTimeRemaining(tournamentId).Ticks < 0;
        }

        public bool HasCompletedTournaments() { return gs.WeeklyTournament.HasCompletedTournaments(); }

        public string GetActiveTournament() { return gs.WeeklyTournament.ActiveTournamentId; }

        // last tournament starting date we viewed
        // used for knowing if we display the "go to leaderboard" or not on start
        // immediately just once per new
        public string GetLastViewedTournamentId() { return gs.WeeklyTournament.LastViewedTournamentId; }
        public DateTime GetLastViewedTournamentTime() { return gs.WeeklyTournament.LastViewedTournamentTime; }

        /// <summary>
        /// Returns the user's record for the last viewed tournament, or an empty record if there is none.
        /// </summary>
        /// <returns></returns>
        public MatchRecord GetLastViewedLeaderboardRecord()
        {
            var rv = gs.WeeklyTournament.LastViewedTournamentRecord;
            // A new empty record is returned when none is stored, so callers need no null check.
            return rv ?? new MatchRecord();
        }

        public string GetTournamentTuningId(string id)
        {
            var tournament = gs.WeeklyTournament.tournaments.get(id);
            if (tournament != null)
            {
                return tournament.tuningId;
            }

            // An unknown tournament id yields an empty string rather than null.
            return "";
        }

        public SimUtil.SimState ComputeTournamentStandings(DateTime time, string tournamentId = null, bool addUserScore = true)
        {
            if (string.IsNullOrEmpty(tournamentId)) { tournamentId = GetActiveTournament(); }
            var standings = TournamentSim.UpdateDailyTrophy(gs, tuning, time, tournamentId, addUserScore);
            return standings;
        }

        public TournamentTuningData.Reward GetRewardForRank(string tournamentKey, int rank)
        {
            TournamentTuningData.Reward rv = null;
            var placeRewards = tuning.tournaments.Tournaments[tournamentKey].PlaceRewards;
            // Entries are checked in list order and the first whose place is -1 or at least the
            // rank wins, so places must ascend with -1 last; with (1,a), (3,b), (-1,c), rank 2
            // gets b, rank 10 gets c, and null is returned if nothing matches.
            foreach (var placeReward in placeRewards)
            {
                if (placeReward.Item1 == -1 || rank <= placeReward.Item1)
                {
                    rv = tuning.tournaments.TournamentRewards.get(placeReward.Item2);
                    break;
                }
            }

            return rv;
        }
    }
}
