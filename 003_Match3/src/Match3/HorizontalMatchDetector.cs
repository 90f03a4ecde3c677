using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Finds every run of three or more same-coloured candies along a row. Each run is taken whole
    /// and runs never overlap; matches come row by row from the top, tiles left to right.
    /// </summary>
    [Serializable]
    public class HorizontalMatchDetector : MatchDetector
    {
        public override List<Match> DetectMatches(GameBoard board)
        {
            List<Match> matches = new List<Match>();
            for (int y = 0; y < board.level.height; y++)
            {
                int x = 0;
                while (x < board.level.width)
                {
                    CandyColor color = ColorAt(board, x, y);
                    int end = x + 1;
                    if (color != CandyColor.Null)
                    {
                        while (end < board.level.width && ColorAt(board, end, y) == color)
                        {
                            end++;
                        }

                        if (end - x >= 3)
                        {
                            Match match = new Match();
                            match.type = MatchType.Horizontal;
                            for (int i = x; i < end; i++)
                            {
                                match.AddTile(board.GetTile(i, y), i, y);
                            }
                            matches.Add(match);
                        }
                    }
                    x = end;
                }
            }
            return matches;
        }

        /// <summary>
        /// Cells without a candy read as Null, which never matches.
        /// </summary>
        private static CandyColor ColorAt(GameBoard board, int x, int y)
        {
            GameObject tile = board.GetTile(x, y);
            Candy candy = tile != null ? tile.GetComponent<Candy>() : null;
            return candy != null ? candy.color : CandyColor.Null;
        }
    }
}
