/*
 * Finds L-shaped groups of five or more same-coloured candies, where a horizontal arm and a
 * vertical arm share one corner cell. The one-argument DetectMatches tries every cell as a corner,
 * tests four arm pairings through GetTile and the Candy colour, and extends each arm past the
 * minimum. The three-argument overload instead joins ready-made horizontal and vertical runs whose
 * end cells coincide, builds a new LShaped match for each pair, and removes the joined runs from
 * the caller's lists. Both read board.level width and height, and the overload treats board.Tiles
 * as a flat row-major list, with cell (x, y) at index y * width + x.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Holds no fields; both overloads work only on the board and the lists passed in.
    /// </summary>
    [Serializable]
    public class LshapedMatchDetector : MatchDetector
    {
        /// <summary>
        /// Tests each cell as a corner against four pairings: an arm toward x+1 or x-1 with an arm
        /// toward y+1 or y-1. Each pairing that holds adds its own Match, so a corner with three
        /// long arms yields two matches that share the corner and one arm. The result is never null
        /// and is empty when no pairing holds.
        /// </summary>
        public override List<Match> DetectMatches(GameBoard board)
        {
            List<Match> matches = new List<Match>();
            for (int y = 0; y < board.level.height; y++)
            {
                // Every column can be a corner: GetTile gives null off the board, so an arm that
                // would leave it on either side is not matched.
                for (int x = 0; x < board.level.width; x++)
                {
                    // Empty cells are skipped before any component lookup, since GetComponent
                    // can't be called on a null tile.
                    GameObject tile = board.GetTile(x, y);
                    if (tile == null)
                        continue;

                    // A tile without a Candy component has no colour, so it can't be a corner.
                    if (tile.GetComponent<Candy>() == null)
                        continue;
                    CandyColor c = tile.GetComponent<Candy>().color;
                    //right horizontal
                    if (board.GetTile(x + 1, y) != null && board.GetTile(x + 1, y).GetComponent<Candy>() != null &&
                        board.GetTile(x + 1, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x + 2, y) != null && board.GetTile(x + 2, y).GetComponent<Candy>() != null &&
                        board.GetTile(x + 2, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y + 1) != null && board.GetTile(x, y + 1).GetComponent<Candy>() != null &&
                        board.GetTile(x, y + 1).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y + 2) != null && board.GetTile(x, y + 2).GetComponent<Candy>() != null &&
                        board.GetTile(x, y + 2).GetComponent<Candy>().color == c)
                    {
                        // Minimum shape: the corner, the cells at x+1 and x+2, and the cells at
                        // y+1 and y+2. The match is added to the result before the arms are
                        // extended; Match is a reference type, so the loops below append to the
                        // same object already in the list.
                        Match newMatch = new Match();
                        newMatch.type = MatchType.LShaped;
                        newMatch.AddTile(board.GetTile(x, y), x, y);
	                    newMatch.AddTile(board.GetTile(x + 1, y), x + 1, y);
	                    newMatch.AddTile(board.GetTile(x + 2, y), x + 2, y);
	                    newMatch.AddTile(board.GetTile(x, y + 1), x, y + 1);
	                    newMatch.AddTile(board.GetTile(x, y + 2), x, y + 2);
                        matches.Add(newMatch);
                        // Extends the horizontal arm from x+3 until the board edge or the first
                        // cell that is empty, not a Candy or another colour. With matching candies
                        // at x = 2..6 on a row and the corner at 2, cells 3 and 4 are already in,
                        // and this loop adds 5 and 6.
                        for(int nh = x+3; nh < board.level.width; nh++)
                        {
                            if(board.GetTile(nh, y) != null && board.GetTile(nh, y).GetComponent<Candy>() != null &&
                                board.GetTile(nh, y).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(nh, y), nh, y);
                            }
                            else
                                break;
                        }
                        // Extends the vertical arm the same way from y+3, so in tiles the corner
                        // comes first, then the minimum arms, then the horizontal extension, then
                        // the vertical one.
                        for(int nv = y+3; nv < board.level.height; nv++)
                        {
                            if(board.GetTile(x, nv) != null && board.GetTile(x, nv).GetComponent<Candy>() != null &&
                                board.GetTile(x, nv).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(x, nv), x, nv);
                            }
                            else
                                break;
                        }
                    }
                    //right horizontal bottom vertical
                    if (board.GetTile(x + 1, y) != null && board.GetTile(x + 1, y).GetComponent<Candy>() != null &&
                        board.GetTile(x + 1, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x + 2, y) != null && board.GetTile(x + 2, y).GetComponent<Candy>() != null &&
                        board.GetTile(x + 2, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y - 1) != null && board.GetTile(x, y - 1).GetComponent<Candy>() != null &&
                        board.GetTile(x, y - 1).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y - 2) != null && board.GetTile(x, y - 2).GetComponent<Candy>() != null &&
                        board.GetTile(x, y - 2).GetComponent<Candy>().color == c)
                    {
                        // Same shape with the vertical arm toward y-1 and y-2.
                        Match newMatch = new Match();
                        newMatch.type = MatchType.LShaped;
                        newMatch.AddTile(board.GetTile(x, y), x, y);
	                    newMatch.AddTile(board.GetTile(x + 1, y), x + 1, y);
	                    newMatch.AddTile(board.GetTile(x + 2, y), x + 2, y);
	                    newMatch.AddTile(board.GetTile(x, y - 1), x, y - 1);
	                    newMatch.AddTile(board.GetTile(x, y - 2), x, y - 2);
                        matches.Add(newMatch);
                        for(int nh = x+3; nh < board.level.width; nh++)
                        {
                            if(board.GetTile(nh, y) != null && board.GetTile(nh, y).GetComponent<Candy>() != null &&
                                board.GetTile(nh, y).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(nh, y), nh, y);
                            }
                            else
                                break;
                        }
                        // Counts down from y-3 and stops at row 0, so the arm never leaves the
                        // board at the low edge.
                        for(int nv = y-3; nv >= 0; nv--)
                        {
                            if(board.GetTile(x, nv) != null && board.GetTile(x, nv).GetComponent<Candy>() != null &&
                                board.GetTile(x, nv).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(x, nv), x, nv);
                            }
                            else
                                break;
                        }
                    }
                    //left horizontal
                    if (board.GetTile(x - 1, y) != null && board.GetTile(x - 1, y).GetComponent<Candy>() != null &&
                        board.GetTile(x - 1, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x - 2, y) != null && board.GetTile(x - 2, y).GetComponent<Candy>() != null &&
                        board.GetTile(x - 2, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y + 1) != null && board.GetTile(x, y + 1).GetComponent<Candy>() != null &&
                        board.GetTile(x, y + 1).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y + 2) != null && board.GetTile(x, y + 2).GetComponent<Candy>() != null &&
                        board.GetTile(x, y + 2).GetComponent<Candy>().color == c)
                    {
                        // Mirror of the first pairing: horizontal arm toward x-1 and x-2, vertical
                        // arm toward y+1 and y+2.
                        Match newMatch = new Match();
                        newMatch.type = MatchType.LShaped;
                        newMatch.AddTile(board.GetTile(x, y), x, y);
	                    newMatch.AddTile(board.GetTile(x - 1, y), x - 1, y);
	                    newMatch.AddTile(board.GetTile(x - 2, y), x - 2, y);
	                    newMatch.AddTile(board.GetTile(x, y + 1), x, y + 1);
	                    newMatch.AddTile(board.GetTile(x, y + 2), x, y + 2);
                        matches.Add(newMatch);
                        // Walks left from x-3, stopping at column 0 or the first cell that breaks
                        // the colour.
                        for(int nh = x-3; nh >= 0; nh--)
                        {
                            if(board.GetTile(nh, y) != null && board.GetTile(nh, y).GetComponent<Candy>() != null &&
                                board.GetTile(nh, y).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(nh, y), nh, y);
                            }
                            else
                                break;
                        }
                        for(int nv = y+3; nv < board.level.height; nv++)
                        {
                            if(board.GetTile(x, nv) != null && board.GetTile(x, nv).GetComponent<Candy>() != null &&
                                board.GetTile(x, nv).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(x, nv), x, nv);
                            }
                            else
                                break;
                        }
                    }
                    //left horizontal bottom vertical
                    if (board.GetTile(x - 1, y) != null && board.GetTile(x - 1, y).GetComponent<Candy>() != null &&
                        board.GetTile(x - 1, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x - 2, y) != null && board.GetTile(x - 2, y).GetComponent<Candy>() != null &&
                        board.GetTile(x - 2, y).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y - 1) != null && board.GetTile(x, y - 1).GetComponent<Candy>() != null &&
                        board.GetTile(x, y - 1).GetComponent<Candy>().color == c &&
                        board.GetTile(x, y - 2) != null && board.GetTile(x, y - 2).GetComponent<Candy>() != null &&
                        board.GetTile(x, y - 2).GetComponent<Candy>().color == c)
                    {
                        // Last pairing: both arms run toward lower indices, x-1, x-2 and y-1, y-2.
                        Match newMatch = new Match();
                        newMatch.type = MatchType.LShaped;
                        newMatch.AddTile(board.GetTile(x, y), x, y);
	                    newMatch.AddTile(board.GetTile(x - 1, y), x - 1, y);
	                    newMatch.AddTile(board.GetTile(x - 2, y), x - 2, y);
	                    newMatch.AddTile(board.GetTile(x, y - 1), x, y - 1);
	                    newMatch.AddTile(board.GetTile(x, y - 2), x, y - 2);
                        matches.Add(newMatch);
                        for(int nh = x-3; nh >= 0; nh--)
                        {
                            if(board.GetTile(nh, y) != null && board.GetTile(nh, y).GetComponent<Candy>() != null &&
                                board.GetTile(nh, y).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(nh, y), nh, y);
                            }
                            else
                                break;
                        }
                        for(int nv = y-3; nv >= 0; nv--)
                        {
                            if(board.GetTile(x, nv) != null && board.GetTile(x, nv).GetComponent<Candy>() != null &&
                                board.GetTile(x, nv).GetComponent<Candy>().color == c)
                            {
                                newMatch.AddTile(board.GetTile(x, nv), x, nv);
                            }
                            else
                                break;
                        }
                    }
                }
            }
            // Matches come ordered by corner row, then column, then in the four pairings' order
            // within one corner.
            return matches;
        }

        /// <summary>
        /// Joins a vertical run with a horizontal run when the vertical run's first or last cell is
        /// also the first or last cell of the horizontal run. Each joined pair becomes a new
        /// LShaped match, and both runs are then removed from the caller's lists, which keep only
        /// unjoined runs. Runs that cross mid-way, as in a T or plus, are not joined here.
        /// </summary>
        public List<Match> DetectMatches(GameBoard board, List<Match> horizontal, List<Match> vertical)
        {
            List<Match> matches = new List<Match>();
            // Maps the flat board index of each horizontal run's first and last tile to that run.
            // Dictionary.Add throws on a repeated key, so no two horizontal runs may share an end
            // cell; runs from DetectRuns never overlap, which keeps this true.
            Dictionary<int, Match> dict = new Dictionary<int, Match>();
            List<Match> remH = new List<Match>();
            List<Match> remV = new List<Match>();
            int n = horizontal.Count;
            for (int i = 0; i < n; i++)
            {
                Match match = horizontal[i];
                int mCount = match.tiles.Count;
                // FindIndex looks for the very GameObject held in the run, so a tile not present
                // in board.Tiles gives -1.
                int first = board.Tiles.FindIndex(x => x == match.tiles[0]);
                int last = board.Tiles.FindIndex(x => x == match.tiles[mCount - 1]);
                dict.Add(first, match);
                dict.Add(last, match);
            }
            int nv = vertical.Count;
            for (int i = 0; i < nv; i++)
            {
                Match vMatch = vertical[i];
                int mVCount = vMatch.tiles.Count;
                int vfirst = board.Tiles.FindIndex(x => x == vMatch.tiles[0]);
                int vlast = board.Tiles.FindIndex(x => x == vMatch.tiles[mVCount - 1]);
                // The first-cell test runs before the last-cell test, so a vertical run whose both
                // ends touch horizontal ends is joined only through its first cell.
                if (dict.ContainsKey(vfirst))
                {
                    
                    Match newMatch = new Match();
                    newMatch.type = MatchType.LShaped;
                    remV.Add(vMatch);
                    // The corner (v == 0) is skipped here because the horizontal run added below
                    // contains it, so the corner appears once in the new match.
                    for (int v = 0; v < mVCount; v++)
                    {
                        if (v == 0)
                            continue;
                        // Vertical neighbours are width entries apart in the flat list: with width
                        // 8 and vfirst 10, v = 1 gives index 18, which is column 2, row 2. This
                        // relies on the run's tiles being ordered by increasing row.
                        int idx = vfirst + v * board.level.width;
                        int hIdx = idx % board.level.width;
                        int vIdx = idx / board.level.width;
                        newMatch.AddTile(vMatch.tiles[v], hIdx, vIdx);
                    }
                    // The horizontal run is copied tile by tile, not changed, its cells being
                    // consecutive indices from its first tile. A horizontal run met by two
                    // vertical runs is copied into both new matches and listed twice in remH.
                    Match hMatch = dict[vfirst];
                    int firstIdx = board.Tiles.FindIndex(x => x == hMatch.tiles[0]);
                    remH.Add(hMatch);
                    int nh = hMatch.tiles.Count;
                    for(int hc = 0; hc < nh; hc++)
                    {
                        int idx = firstIdx + hc;
                        int hIdx = idx % board.level.width;
                        int vIdx = idx / board.level.width;
                        newMatch.AddTile(hMatch.tiles[hc], hIdx, vIdx);
                    }
                    matches.Add(newMatch);
                }
                else if (dict.ContainsKey(vlast))
                {
                    // Same join through the vertical run's last cell: that cell is the corner, so
                    // it is the one skipped, while coordinates still count from vfirst.
                    Match newMatch = new Match();
                    newMatch.type = MatchType.LShaped;
                    remV.Add(vMatch);
                    for (int v = 0; v < mVCount; v++)
                    {
                        if (v == mVCount - 1)
                            continue;
                        int idx = vfirst + v * board.level.width;
                        int hIdx = idx % board.level.width;
                        int vIdx = idx / board.level.width;
                        newMatch.AddTile(vMatch.tiles[v], hIdx, vIdx);
                    }
                    Match hMatch = dict[vlast];
                    int firstIdx = board.Tiles.FindIndex(x => x == hMatch.tiles[0]);
                    remH.Add(hMatch);
                    int nh = hMatch.tiles.Count;
                    for(int hc = 0; hc < nh; hc++)
                    {
                        int idx = firstIdx + hc;
                        int hIdx = idx % board.level.width;
                        int vIdx = idx / board.level.width;
                        newMatch.AddTile(hMatch.tiles[hc], hIdx, vIdx);
                    }
                    matches.Add(newMatch);
                }
            }
            // Removal waits until both loops finish, because vertical is walked by index and
            // removing from it mid-loop would skip entries. List.Remove deletes the first equal
            // entry and returns false when none is left, so a run listed twice is removed once
            // without error.
            n = remH.Count;
            for(int i = 0; i < n; i++)
            {
                horizontal.Remove(remH[i]);
            }
            n = remV.Count;
            for(int i = 0; i < n; i++)
            {
                vertical.Remove(remV[i]);
            }
            return matches;
        }
    }
}
