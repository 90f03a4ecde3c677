/*
 * Builds ranked leaderboards from tournament standings computed by TournamentFunctions.
 * GetLeaderboard turns the sorted standings into entries with 1-based ranks and records where the
 * user sits. ModifyLeaderboardNearUser and ModifyLeaderboardWithRanks then cut a window out of
 * that list and rebase the user's index to it.
 */
using System.Collections.Generic;

namespace GameServer
{

	public struct LeaderboardFunctions
	{
		private GameStateData gs;
		private TuningData tuning;

		public LeaderboardFunctions(GameStateData gs, TuningData tuning)
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static LeaderboardFunctions Create(GameStateData gs, TuningData tuning)
		{
			return new LeaderboardFunctions(gs, tuning);
		}

		public class LeaderboardData
		{
			public List<LeaderboardEntry> entries;
			public int userIndex;
			public int userRank;

		}

		/// <summary>
		/// With no score given, standings come from saved results. When a score is given, the
		/// user's record is replaced and the table re-sorted before ranks are assigned, so the new
		/// score appears in the user's position.
		/// </summary>
		public LeaderboardFunctions.LeaderboardData GetLeaderboard(string leaderboardId, System.DateTime time, MatchRecord userScore = null)
		{
			bool updateFromSaved = userScore == null;
			TournamentFunctions tournFunc = TournamentFunctions.Create(gs, tuning);
			SimUtil.SimState tournamentState = tournFunc.ComputeTournamentStandings(time, leaderboardId, updateFromSaved);
			
			if( !updateFromSaved )
			{
				tournamentState.userEntry.record = userScore;
				tournamentState.UpdateSortedTable( true );
			}
			LeaderboardData leaderboardData = CreateLeaderboard( tournamentState );

			return leaderboardData;
		}

		public LeaderboardFunctions.LeaderboardData GetLeaderboardNearUser(string leaderboardId, System.DateTime time, int numEntries, MatchRecord userScore = null)
		{
			LeaderboardData leaderboardData = GetLeaderboard( leaderboardId, time, null );
			LeaderboardData data = ModifyLeaderboardNearUser( leaderboardData, numEntries, 0 );
			return data;
		}

		public LeaderboardFunctions.LeaderboardData CreateLeaderboard(SimUtil.SimState tournamentState)
		{
			LeaderboardFunctions.LeaderboardData lbData = new LeaderboardFunctions.LeaderboardData();

			lbData.entries = new List<LeaderboardFunctions.LeaderboardEntry>(tournamentState.sortedTable.Count);

			int i = 1;
			foreach (SimUtil.SimState.Entry entry in tournamentState.sortedTable)
			{
				// The object casts force a reference comparison, so only the user's own entry sets
				// userRank and userIndex; if it is absent, both stay 0.
				if ((object)entry == (object)tournamentState.userEntry)
				{
					lbData.userRank = i;
					lbData.userIndex = i - 1;
				}

				LeaderboardFunctions.LeaderboardEntry ntry = new LeaderboardFunctions.LeaderboardEntry();
				ntry.name = entry.team.name;
				ntry.rank = i++;
				ntry.score = entry.record.Points;

				lbData.entries.Add(ntry);

			}
			return lbData;
		}

		/// <summary>
		/// Takes count entries starting at index topRank and, when appendUser is set, adds the user
		/// at the end if missing. LeaderboardEntry has no Equals override, so Contains and IndexOf
		/// match the same object. The passed object is changed in place and returned.
		/// </summary>
		public LeaderboardFunctions.LeaderboardData ModifyLeaderboardWithRanks(LeaderboardFunctions.LeaderboardData lb, int topRank, int count, bool appendUser)
		{
			LeaderboardEntry userEntry = lb.entries[lb.userIndex];
			List<LeaderboardEntry> leaderboardEntries = lb.entries.GetRange( topRank, count );
			bool userInList = leaderboardEntries.Contains( userEntry );

			if( appendUser && !userInList )
			{
				leaderboardEntries.Add( lb.entries[ lb.userIndex ] );
				userInList = true;
			}

			if( userInList )
			{
				lb.userIndex = leaderboardEntries.IndexOf( userEntry );
			}

			lb.entries = leaderboardEntries;
			return lb;
		}

		/// <summary>
		/// Centres a window on the user, then shifts it back inside the list. Example with 100
		/// entries and 10 wanted: user index 50 gives indices 45 to 54, user index 2 gives 0 to 9,
		/// and user index 98 gives 90 to 99.
		/// </summary>
		public LeaderboardFunctions.LeaderboardData ModifyLeaderboardNearUser(LeaderboardFunctions.LeaderboardData leaderboardData, int numEntries, int padBelow)
		{
			int topRank = leaderboardData.userIndex - numEntries/2;
			numEntries = System.Math.Min(numEntries + padBelow, leaderboardData.entries.Count);
			int bottomRank = topRank + numEntries;

			if (topRank < 0)
			{
				topRank = 0;
			}
			else if (bottomRank > leaderboardData.entries.Count)
			{
				topRank = leaderboardData.entries.Count - numEntries;
			}

			var leaderboard = ModifyLeaderboardWithRanks( leaderboardData, topRank, numEntries, false);
			return leaderboard;

		}



		public class LeaderboardEntry
		{
			public string name;
			public int rank;
			public int score;
		}

	}
}
