using System;
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// One puzzle as stored in Resources/Levels/&lt;number&gt;.json: the grid of level tiles (row by
    /// row, width * height of them), the goals, the colours that may spawn, the move or time limit,
    /// the collectables that may drop, and the patient (score is the patient's health to fill).
    /// </summary>
    [Serializable]
    public class Level
    {
        public int width;
        public int height;
        public List<LevelTile> tiles;
        public List<Goal> goals;
        public List<CollectableSpawn> collectableSpawns;
        public List<CandyColor> availableColors;

        public int limit;
        public LimitType limitType;

        public bool awardSpecialCandies;
        public AwardedSpecialCandyType awardedSpecialCandyType;

        public int score;
        public string patientId;

        /// <summary>
        /// Throws if the level cannot be played: no grid, a tile list that does not fill it, no
        /// colour to spawn, no limit, or goals that are missing or of an unknown kind. A null tile
        /// is an empty cell.
        /// </summary>
        public void Validate()
        {
            if (width <= 0 || height <= 0)
            {
                throw new InvalidOperationException($"Level is {width} x {height}; both sides must be positive.");
            }

            if (tiles == null || tiles.Count != width * height)
            {
                throw new InvalidOperationException($"Level has {(tiles == null ? 0 : tiles.Count)} tiles; a {width} x {height} grid needs {width * height}.");
            }

            if (availableColors == null || availableColors.Count == 0)
            {
                throw new InvalidOperationException("Level has no available colours.");
            }

            if (availableColors.Contains(CandyColor.Null))
            {
                throw new InvalidOperationException("Level lists Null as an available colour.");
            }

            if (limit <= 0)
            {
                throw new InvalidOperationException($"Level limit is {limit}; it must be positive.");
            }

            if (goals == null)
            {
                throw new InvalidOperationException("Level has no goal list.");
            }

            int nullGoal = goals.IndexOf(null);
            if (nullGoal != -1)
            {
                throw new InvalidOperationException($"Level goal {nullGoal} is of an unknown kind.");
            }
        }
    }
}
