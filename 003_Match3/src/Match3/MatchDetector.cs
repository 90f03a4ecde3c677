using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    [Serializable]
    public abstract class MatchDetector
    {
        /// <summary>
        /// Returns the matches found on the board. Subclasses decide whether an empty list or null
        /// means none.
        /// </summary>
        public abstract List<Match> DetectMatches(GameBoard board);

        /// <summary>
        /// Every run of three or more same-coloured candies along the rows (Horizontal) or down the
        /// columns (Vertical). Each run is taken whole and runs never overlap; matches come line by
        /// line from the first, tiles in order along the line.
        /// </summary>
        protected static List<Match> DetectRuns(GameBoard board, MatchType type)
        {
            bool horizontal = type == MatchType.Horizontal;
            int lines = horizontal ? board.level.height : board.level.width;
            int length = horizontal ? board.level.width : board.level.height;

            List<Match> matches = new List<Match>();
            for (int line = 0; line < lines; line++)
            {
                int start = 0;
                while (start < length)
                {
                    CandyColor color = ColorAt(board, horizontal, line, start);
                    int end = start + 1;
                    if (color != CandyColor.Null)
                    {
                        while (end < length && ColorAt(board, horizontal, line, end) == color)
                        {
                            end++;
                        }

                        if (end - start >= 3)
                        {
                            Match match = new Match();
                            match.type = type;
                            for (int i = start; i < end; i++)
                            {
                                int x = horizontal ? i : line;
                                int y = horizontal ? line : i;
                                match.AddTile(board.GetTile(x, y), x, y);
                            }
                            matches.Add(match);
                        }
                    }
                    start = end;
                }
            }
            return matches;
        }

        /// <summary>
        /// Cells without a candy read as Null, which never matches.
        /// </summary>
        private static CandyColor ColorAt(GameBoard board, bool horizontal, int line, int i)
        {
            GameObject tile = horizontal ? board.GetTile(i, line) : board.GetTile(line, i);
            Candy candy = tile != null ? tile.GetComponent<Candy>() : null;
            return candy != null ? candy.color : CandyColor.Null;
        }
    }
}
