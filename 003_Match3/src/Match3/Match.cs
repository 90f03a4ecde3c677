/*
 * One matched group of tiles with its kind; AddTile appends to tiles and indices together, so
 * equal positions in both describe one cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    public class Match
    {
        public readonly List<GameObject> tiles = new List<GameObject>();
        public readonly List<Vector2Int> indices = new List<Vector2Int>();
        public MatchType type;

        public void AddTile(GameObject tile, int hIdx, int vIdx)
        {
            tiles.Add(tile);
            indices.Add(new Vector2Int(hIdx, vIdx));
        }
    }
}
