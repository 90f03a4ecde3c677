using System;
using System.Collections.Generic;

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
    }
}
