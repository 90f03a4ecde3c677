using System;
using System.Collections.Generic;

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
            return DetectRuns(board, MatchType.Horizontal);
        }
    }
}
