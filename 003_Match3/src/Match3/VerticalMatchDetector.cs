using System;
using System.Collections.Generic;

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
            return DetectRuns(board, MatchType.Vertical);
        }
    }
}
