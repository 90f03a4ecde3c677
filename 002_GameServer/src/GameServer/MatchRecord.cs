/*
 * Keeps a team's or player's win, draw and loss counts plus goals. MatchDefs.PointMap prices each
 * result, and MatchRecord derives games played, points and goal difference from the stored
 * counters. Add accumulates another record into this one in place. Reverse turns a result into the
 * opposing side's result.
 */
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class MatchDefs
    {
        /// <summary>
        /// A loss still earns points: 25 for a win, 15 for a draw, 10 for a loss.
        /// </summary>
        public static Dictionary<MatchResult, int> PointMap = new Dictionary<MatchResult, int>
        {
            { MatchResult.Win, 25 },
            { MatchResult.Draw, 15 },
            { MatchResult.Loss, 10 }
        };
    }

    public static class MatchResultExt
    {
        /// <summary>
        /// Win and Loss swap; Draw and any other value, including Count, come back as Draw.
        /// </summary>
        public static MatchResult Reverse(this MatchResult result)
        {
            switch (result)
            {
                case MatchResult.Win:
                    return MatchResult.Loss;
                case MatchResult.Loss:
                    return MatchResult.Win;
                default:
                    return MatchResult.Draw;
            }
        }
    }

    public class MatchRecord : IMatchRecord
	{
		public int Wins { get; set; }

		public int Losses { get; set; }

        public int Draws { get; set; }

        public int GoalsConceded { get; set; }

        public int GoalsScored { get; set; }

        /// <summary>
        /// Kept out of serialization so only the named counters are stored. Any value other than
        /// Win, Draw or Loss, such as Count, throws.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
		public int this[MatchResult result]
        {
			get
            {
                switch(result)
                {
                    case MatchResult.Win: return this.Wins;
                    case MatchResult.Draw: return this.Draws;
                    case MatchResult.Loss: return this.Losses;
                    default: throw new IndexOutOfRangeException("Invalid Match Result Value passed");
                }
            }
            set
            {
                switch (result)
                {
                    case MatchResult.Win:   this.Wins = value;  return;
                    case MatchResult.Draw:  this.Draws = value;  return;
                    case MatchResult.Loss:  this.Losses = value;  return;
                    default: throw new IndexOutOfRangeException("Invalid Match Result Value passed");
                }

            }
        }        

        [System.Runtime.Serialization.IgnoreDataMember]
        public int this[string result]
        {
            get
            {
                // The name is parsed into a MatchResult first. A parsed value outside the three
                // results throws.
                MatchResult parsed = StringToEnumValue.ToEnum<MatchResult>(result);

                switch (parsed)
                {
                    case MatchResult.Win: return this.Wins;
                    case MatchResult.Draw: return this.Draws;
                    case MatchResult.Loss: return this.Losses;
                    default: throw new IndexOutOfRangeException("Invalid Match Result Value passed");
                }
            }
        }

        public int GamesPlayed
        {
            get { return Wins + Losses + Draws; }
            // The setter discards its value, so the count is always recomputed from the three
            // counters.
            private set { }
        }
        public override string ToString()
        {
            // Assumes the enum values 0 through Count-1 are exactly the three results; any other
            // value would make the indexer throw. Counts are joined with "-" in the enum's numeric
            // order.
            string[] values = new string[(int)MatchResult.Count];
            for (int i = 0; i < (int)MatchResult.Count; i++)
            {
                values[i] = this[(MatchResult)i].ToString();
            }

            return string.Join("-", values);
        }

        public int Points
        {
            get
            {
                int points = 0;
                for (int i = 0; i < (int)MatchResult.Count; i++)
                {
                    // For example, 3 wins, 1 draw and 2 losses give 3*25 + 1*15 + 2*10 = 110.
                    points += MatchDefs.PointMap[(MatchResult)i] * this[(MatchResult)i];
                }
                return points;
            }
            private set { }
        }

        public int GoalDifferential
        {
            get { return GoalsScored - GoalsConceded; }
            private set { }
        }

        public string GoalDifferentialStr
        {
            // For example, a difference of 3 gives "+3", -2 gives "-2" and 0 gives "0".
            get { var diff = GoalDifferential; return (diff > 0 ? "+" + diff : diff.ToString()); }
            private set { }
        }

        /// <summary>
        /// Changes this record rather than making a new one, and returns it so calls can be
        /// chained. A null rhs throws on the first access.
        /// </summary>
        public MatchRecord Add(MatchRecord rhs)
        {
            this.Wins += rhs.Wins;
            this.Losses += rhs.Losses;
            this.Draws += rhs.Draws;
            this.GoalsConceded += rhs.GoalsConceded;
            this.GoalsScored += rhs.GoalsScored;

            return this;
        }
    }
}
