using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Finds every run of three or more same-coloured candies down a column. Each run is taken
    /// whole and runs never overlap; matches come column by column from the left, tiles top to
    /// bottom.
    /// </summary>
    [Serializable]
    public class VerticalMatchDetector : MatchDetector
    {
        public override List<Match> DetectMatches(GameBoard board)
        {
            List<Match> matches = new List<Match>();
            for (int x = 0; x < board.level.width; x++)
            {
                int y = 0;
                while (y < board.level.height)
                {
                    CandyColor color = ColorAt(board, x, y);
                    int end = y + 1;
                    if (color != CandyColor.Null)
                    {
                        while (end < board.level.height && ColorAt(board, x, end) == color)
                        {
                            end++;
                        }

                        if (end - y >= 3)
                        {
                            Match match = new Match();
                            match.type = MatchType.Vertical;
                            for (int i = y; i < end; i++)
                            {
                                match.AddTile(board.GetTile(x, i), x, i);
                            }
                            matches.Add(match);
                        }
                    }
                    y = end;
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
