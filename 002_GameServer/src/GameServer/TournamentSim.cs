/*
 * Rebuilds a tournament league table from the player's state. For one tournament entry it restores
 * the random state saved with that entry and names NumTeams - 1 bot teams from a shuffled copy of
 * the bot name list. Each bot gets an archetype, a game count and a win/draw/loss sequence, and
 * its games are spread over the tournament's duration; only games timed at or before the elapsed
 * time are counted. The user's stored record is then added and the table is sorted with
 * SimState.UpdateSortedTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RandomExtensions;
using dortelor.tech;
using Newtonsoft.Json.Linq;
using static GameServer.SimUtil;
using Newtonsoft.Json.Serialization;

namespace GameServer{
    public class DailyTrophyTeam : SimUtil.SimTeam
    {
        public static DailyTrophyTeam Create(System.Collections.Generic.IList<string> teamNames, dortelor.tech.hhRandom r, List<string> usednames)
        {
            var result = new DailyTrophyTeam();
            
            // find non used name for team from teamNames
            result.name = r.Choice(teamNames.Where(_ => !usednames.Contains(_)).ToList());
            result.logo = "placeholder";
            return result;
        }

        public static DailyTrophyTeam Create(GameStateData gs)
        {
            var result = new DailyTrophyTeam();
            
            result.name = gs.User.Id;
            result.logo = "placeholder";
            return result;
        }
    }

    public static class TournamentSim
    {

        public static SimState UpdateDailyTrophy(GameStateData gs, GameServer.TuningData tuning, DateTime time, string tournamentId, bool addUserScore = true)
        {
            var tournaments = gs.WeeklyTournament;
            if(tournaments == null)
            {
                return null;
            }

            var tournament = tournaments.tournaments.getValue(tournamentId);
            if(tournament == null)
            {
                return null;
            }

            // Converts an absolute time into seconds since the entry's start; the other overload
            // clamps this to the duration.
            return UpdateDailyTrophy(gs, tuning, tournamentId, TimeSpan.FromTicks(time.Ticks - tournament.StartTime.Ticks).TotalSeconds, addUserScore);
        }

        /// <summary>
        /// Returns null when the player has no tournament state or no entry for tournamentId; a
        /// null timeSinceStart means the current ServerTime.
        /// </summary>
        public static SimState UpdateDailyTrophy(GameStateData gs, GameServer.TuningData tuning, string tournamentId, double? timeSinceStart = null, bool addUserScore = true)
        {
            var tournaments = gs.WeeklyTournament;
            if(tournaments == null)
            {
                return null;
            }

            var tournament = tournaments.tournaments.getValue(tournamentId);
            if(tournament == null)
            {
                return null;
            }
            

            // The schedule key is the entry's DailyTrophyType name, such as Regular, so every enum
            // value in use needs a matching Tournaments entry.
            var d                   = tuning.tournaments.Tournaments[tournament.dailyTrophyType.ToString()];
            var m                   = tuning.tournaments.Difficulty["Easy"]; //currently hard coded

            timeSinceStart          = timeSinceStart ?? TimeSpan.FromTicks(ServerTime.UtcNow.Ticks - tournament.StartTime.Ticks).TotalSeconds;
            float duration          = (float) tournament.Duration.TotalSeconds;
            // Example: an 86,400 s tournament with a 600 s delay gives min(600, 8,640) = 600, so
            // no bot game is placed before 600 s.
            float minFirstGameTime  = Math.Min(d.MinFirstGamePlayDelay, duration*0.1f); //must be a min portion of elapsed time before getting a result to not be nonsense
            
            SimState simState      = new SimUtil.SimState();
            simState.sortedTable   = new System.Collections.Generic.List<SimState.Entry>(d.NumTeams - 1);
            if(timeSinceStart > duration)
            {
                timeSinceStart = duration;
            }

            hhRandom r       = new hhRandom();
            // The draws below start from the random state stored with this entry rather than from
            // a new generator's state.
            r.SetState(tournament.randomSeed.ToObject<hhRandom.WHState>());
            var teamNames    = new System.Collections.Generic.List<string>(tuning.bots.DynamicBotNames);
            r.Shuffle(teamNames);
            // The player fills the last of the NumTeams slots, so the bot name list needs at least
            // NumTeams - 1 names or teamNames[i] throws.
            for(int i=0; i<d.NumTeams - 1; ++i)
            {
                var team        = new DailyTrophyTeam() { name = teamNames[i]};
                var entry       = new SimState.Entry(team);
                simState.sortedTable.Add(entry);

                string archKey;
                TeamArchetype arch          = GetTeamArchetype(r, m.Seeding, tuning.tournaments.TeamArchetypes, out archKey);
                
                // Example: a GP draw of 0.8 with NumGames 10 gives 8 games; the cap to NumGames
                // applies before the MinGP floor, so MinGP can still exceed NumGames.
                int matchCount              = (int)(r.Gaussian(arch.GP)*d.NumGames);
                if(d.CapMaxGames)
                {
                    matchCount              = Math.Min(matchCount, d.NumGames);
                }
                matchCount                  = Math.Max(matchCount, arch.MinGP);
                int targetWin;
                double chanceForDraw;
                GetRecordProbabilities(r, arch, matchCount, out targetWin, out chanceForDraw);

                System.Collections.Generic.List<MatchResult> results = new System.Collections.Generic.List<MatchResult>(matchCount);
                int maxRange                                         = 1000;
                System.Collections.Generic.List<int> pr              = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(0, maxRange));
                System.Collections.Generic.List<float> times         = new System.Collections.Generic.List<float>();
                for(int j=0; j<matchCount; ++j)
                {
                    MatchResult res = CalculateMatchResult(r, j, targetWin, chanceForDraw);
                    results.Add(res);
                    
                    //time between  [MIN_FIRST_GAME_PLAY_DELAY, remaining time]
                    float time      = ((float)r.TakeItem(pr)/(float)maxRange)*duration; //time in match

                    time            = Math.Max(minFirstGameTime, time); //don't count results less than the min time
                    times.Add(time);
                }
                // Sorted times are paired with results picked by TakeItem rather than taken in
                // generation order, where the first targetWin results are all wins.
                times.Sort(); //need to play games in timely order
                for(int j = 0; j<matchCount; ++j)
                {
                    float  time = times[j];
                    MatchResult res = r.TakeItem(results);
                    // timeSinceStart was clamped to the duration and every game time is at most
                    // the duration, so once the tournament ends all generated games count.
                    if(time <= timeSinceStart)
                    {
                        entry.record[res]++;
                    } //else game is ongoing
                }
            }

            simState.userEntry             = new SimState.Entry(new DailyTrophyTeam() { name = gs.User.Id });
            // The user's row uses the record saved on the tournament entry, so the user's results
            // come from play rather than simulation.
            simState.userEntry.record      = tournament.userRecord;
            simState.UpdateSortedTable(true);

            return simState;
        }
    }
}
