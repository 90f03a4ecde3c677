using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Game-wide settings from Resources/game_configuration.json: the score of each kind of tile
    /// and cell overlay, the camera zoom (per screen resolution, else the default), and the lives
    /// rules.
    /// </summary>
    [Serializable]
    public class GameConfiguration
    {
        public int maxLives;
        /// <summary>
        /// Seconds until the next life.
        /// </summary>
        public int timeToNextLife;
        public int livesRefillCost;

        /// <summary>
        /// TileScore entries score a kind of tile, ElementScore entries the overlay of its cell.
        /// Kinds without an entry score nothing.
        /// </summary>
        public List<ScoreOverride> scoreOverrides;

        [DefaultValue(1f)]
        public float zoomLevel = 1f;
        public List<ResolutionOverride> resolutionOverrides;

        /// <summary>
        /// The score for exploding this tile: its kind's score plus that of the overlay still on its
        /// cell.
        /// </summary>
        public int GetTileScore(Tile tile)
        {
            if (tile == null || scoreOverrides == null)
            {
                return 0;
            }

            TileScoreType tileType = GetTileScoreType(tile);
            ElementType elementType = ElementType.None;
            if (tile.board != null && tile.board.level != null)
            {
                int index = tile.board.GetIndex(tile.x, tile.y);
                if (index >= 0 && index < tile.board.level.tiles.Count && tile.board.level.tiles[index] != null)
                {
                    elementType = tile.board.level.tiles[index].elementType;
                }
            }

            int score = 0;
            bool tileScored = false;
            bool elementScored = false;
            foreach (ScoreOverride scoreOverride in scoreOverrides)
            {
                TileScore tileScore = scoreOverride as TileScore;
                if (tileScore != null && !tileScored && tileScore.type == tileType)
                {
                    score += tileScore.score;
                    tileScored = true;
                }

                ElementScore elementScore = scoreOverride as ElementScore;
                if (elementScore != null && !elementScored && elementType != ElementType.None && elementScore.type == elementType)
                {
                    score += elementScore.score;
                    elementScored = true;
                }
            }

            return score;
        }

        /// <summary>
        /// The zoom of the override made for this exact screen size, else the default zoomLevel.
        /// </summary>
        public float GetZoomLevel()
        {
            if (resolutionOverrides != null)
            {
                foreach (ResolutionOverride resolution in resolutionOverrides)
                {
                    if (resolution != null && resolution.width == Screen.width && resolution.height == Screen.height)
                    {
                        return resolution.zoomLevel;
                    }
                }
            }

            return zoomLevel;
        }

        private static TileScoreType GetTileScoreType(Tile tile)
        {
            if (tile is Collectable)
            {
                return TileScoreType.Collectable;
            }

            if (tile is SpecialBlock)
            {
                return TileScoreType.SpecialBlock;
            }

            if (tile is StripedCandy || tile is WrappedCandy || tile is ColorBomb)
            {
                return TileScoreType.SpecialCandy;
            }

            return TileScoreType.NormalCandy;
        }
    }
}
