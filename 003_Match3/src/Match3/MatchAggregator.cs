/*
 * Merges horizontal and vertical runs that share any cell, not only an end cell, into the
 * horizontal run's Match, which is retyped Aggregated and gains the vertical run's other tiles.
 * The one-argument DetectMatches returns null; the work is in the overload taking both run lists,
 * which edits horizontal Match objects in place and removes every merged run from both input
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3
{
    [Serializable]
    public class MatchAggregator : MatchDetector
    {
        public override List<Match> DetectMatches(GameBoard board)
        {
            return null;
        }

        public List<Match> DetectMatches(GameBoard board, List<Match> horizontal, List<Match> vertical)
        {
            List<Match> matches = new List<Match>();
            Dictionary<int, Match> dict = new Dictionary<int, Match>();
            List<Match> remH = new List<Match>();
            List<Match> remV = new List<Match>();
            int n = horizontal.Count;
            for (int i = 0; i < n; i++)
            {
                Match match = horizontal[i];
                int mCount = match.tiles.Count;
                // Every tile of every horizontal run is keyed by its flat board index; Add throws
                // on a repeated index, which non-overlapping runs avoid.
                for (int j = 0; j < mCount; j++)
                {
                    int first = board.Tiles.FindIndex(x => x == match.tiles[j]);
                    dict.Add(first, match);
                }
            }

            int nv = vertical.Count;
            for (int i = 0; i < nv; i++)
            {
                Match vMatch = vertical[i];
                int mVCount = vMatch.tiles.Count;
                int vfirst = board.Tiles.FindIndex(x => x == vMatch.tiles[0]);
                for (int j = 0; j < mVCount; j++)
                {
                    int vindex = board.Tiles.FindIndex(x => x == vMatch.tiles[j]);
                    // The vertical run's first shared cell decides the merge, and break ends the
                    // scan, so each vertical run joins at most one horizontal run.
                    if (dict.ContainsKey(vindex))
                    {
                        Match hMatch = dict[vindex]; //The corresponding horizontal match
                        hMatch.type = MatchType.Aggregated;
                        remV.Add(vMatch);
                        for (int v = 0; v < mVCount; v++)
                        {
                            if (v == j) //Dont add corresponding tile
                                continue;
                            int idx = vfirst + v * board.level.width;
                            int hIdx = idx % board.level.width;
                            int vIdx = idx / board.level.width;
                            hMatch.AddTile(vMatch.tiles[v], hIdx, vIdx);
                        }

                        remH.Add(hMatch);
                        // Several vertical runs can cross one horizontal run; each adds its tiles
                        // to the same object, which appears once in the result but repeatedly in
                        // remH.
                        if (!matches.Contains(hMatch))
                            matches.Add(hMatch);
                        break;
                    }
                }
            }

            n = remH.Count;
            for (int i = 0; i < n; i++)
            {
                horizontal.Remove(remH[i]);
            }

            n = remV.Count;
            for (int i = 0; i < n; i++)
            {
                vertical.Remove(remV[i]);
            }

            return matches;
        }
    }
}
