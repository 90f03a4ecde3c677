/*
 * Shared tournament-simulation helpers. SimState holds a league table of Entry objects, each
 * pairing a SimTeam with a MatchRecord, plus the user's entry. UpdateSortedTable orders that table
 * by points, then goal differential, then the user first, and GetRank reads 1-based positions from
 * it. The other helpers turn an archetype's Gaussian parameters into a bot's win target and draw
 * chance, using the hhRandom passed in.
 */
using dortelor.tech;
using RandomExtensions;
using System;

namespace GameServer
{
    public static class SimUtil {

        public class SimState{
            public Entry userEntry;
            public System.Collections.Generic.List<Entry> sortedTable = new System.Collections.Generic.List<Entry>();

            public class Entry {
                public SimTeam team;
                public MatchRecord record;

                public Entry(SimTeam team)
                {
                    this.team = team;
                    record = new MatchRecord();
                }

                public class SortByRecord : System.Collections.Generic.IComparer<Entry>
                {
                    public Entry playerEntry;

                    /// <summary>
                    /// Orders higher points first, then higher goal differential, then playerEntry
                    /// ahead of anyone it ties with; other full ties return 0. Example: a on 9
                    /// points and b on 6 gives 6 - 9 = -3, so a sorts first.
                    /// </summary>
                    public int Compare(Entry a, Entry b)
                    {
                        int result = b.record.Points - a.record.Points;

                        if(result == 0)
                        {
                            //goal diff
                            if(a.record.GoalDifferential < b.record.GoalDifferential)
                            {
                                result = 1;
                            }
                            else if(a.record.GoalDifferential > b.record.GoalDifferential)
                            {
                                result = -1;
                            }
                        }

                        if(result == 0)
                        {
                            //tie breaker user favored
                            if(a == playerEntry)
                            {
                                result = -1;
                            }
                            else if(b == playerEntry)
                            {
                                result = 1;
                            }
                        }
                        return result;
                    }
                }
            
            }

            /// <summary>
            /// Returns the 1-based position of entry in sortedTable, matched by reference, or -1
            /// when it is absent, so call UpdateSortedTable first for a meaningful rank.
            /// </summary>
            public int GetRank(Entry entry)
            {
                int result = 1;
                foreach(Entry t in sortedTable)
                {
                    if(entry == t)
                    {
                        return result;
                    }
                    ++result;
                }
                return -1;
            }

            public void UpdateSortedTable(bool addUserEntry = true)
            {
                // The user is added at most once; with addUserEntry false, a user not already in
                // the table stays out of it.
                if(addUserEntry && !sortedTable.Contains(userEntry))
                {
                    sortedTable.Add(userEntry);
                }

                System.Collections.Generic.List<Entry> entries           = new System.Collections.Generic.List<Entry>();
                // Groups run from the highest point total down; within each, goal differential
                // descends, and within equal goal differential the user comes first because true
                // sorts above false. LINQ ordering is stable, so other tied entries keep their
                // previous order.
                var points                                               = System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Where(sortedTable, _ => true), _ => _.record.Points);
                foreach(int point in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(points, _ => _.record.Points)))
                {
                    var goalDiff = System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Where(points, _ => _.record.Points == point), _ => _.record.GoalDifferential);
                    foreach(int diff in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(goalDiff, _ => _.record.GoalDifferential)))
                    {
                        var user = System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Where(goalDiff, _ => _.record.GoalDifferential == diff), _ => _ == userEntry);
                        entries.AddRange(user); //no shuffling for same points
                    }
                }
                sortedTable = entries;
            }
        }

        /// <summary>
        /// Calculates match result based on index (if index >= target it's a loss)
        /// and percent chance to draw
        /// </summary>
        public static MatchResult CalculateMatchResult(hhRandom r, int index, int targetWin, double chanceForDraw)
        {
            MatchResult result = MatchResult.Count;
            // Indices below targetWin are always wins; any other index is a draw when NextFloat is
            // below chanceForDraw, otherwise a loss. Example: targetWin 3 makes indices 0 to 2
            // wins.
            if (index < targetWin)
            {
                result = MatchResult.Win;
            }
            else if (r.NextFloat() < chanceForDraw)
            {
                result = MatchResult.Draw;
            }
            else
            {
                result = MatchResult.Loss;
            }
            return result;
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class SimTeam
        {
            [Newtonsoft.Json.JsonProperty]
            public string name;
            
            [Newtonsoft.Json.JsonProperty]
            public string logo;
        }

        public class TeamArchetype
        {
            public RandomExtensions.GaussianParams GP;
            public RandomExtensions.GaussianParams WinPct;
            public RandomExtensions.GaussianParams ChanceForDraw;
            public int MinGP;
        }

        public static TeamArchetype GetTeamArchetype(hhRandom r, System.Collections.Generic.List<Tuple<int, string>> seeding, System.Collections.Generic.Dictionary<string, TeamArchetype> archetypes, out string archetypeId)
        {
            //pick a random archetype
            string arch = r.DiscretePDF(seeding, 1)[0];
            TeamArchetype result = archetypes[arch];
            archetypeId = arch;
            return result;
        }

        public static void GetRecordProbabilities(hhRandom r, TeamArchetype arch, int gameCount, out int targetWin, out double chanceForDraw)
        {
            chanceForDraw = r.Gaussian(arch.ChanceForDraw);
            // Half the draw chance comes off the win share before scaling and truncating. Example:
            // a WinPct draw of 0.6, chanceForDraw 0.2 and 10 games give (0.6 - 0.1) × 10 = 5 wins;
            // a result of zero or less means no wins.
            targetWin     = (int)((r.Gaussian(arch.WinPct) - chanceForDraw * 0.5) * gameCount);
        }
    }
}
