/*
 * Defines level goals and reads them from JSON. Each goal class checks a GameState for completion
 * and supplies an icon, a target number and display text. GoalConverter reads any object declared
 * as the abstract Goal type. It uses the object's "$type" tag to pick one of six concrete goal
 * classes and fills that class from the same JSON. Unknown tags yield null, and writing through
 * the converter is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Every goal answers four things: whether a game state meets it, which icon to show, which
    /// number it targets, and the text to show for that number.
    /// </summary>
    [Serializable]
    public abstract class Goal
    {
        public abstract bool IsComplete(GameState state);
        public abstract Texture2D GetIcon();
        public abstract int GetValue();
        public abstract string GetDisplayText();
    }
    
    public class GoalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // This matches only the exact abstract type, so the nested ToObject calls below fill
            // the concrete subclasses without re-entering this converter.
            return objectType == typeof(Goal);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so its "$type" tag can be inspected before choosing
            // which concrete class to fill.
            JObject jsonObject = JObject.Load(reader);

            // Tags are matched by substring, so a tag that has a namespace-qualified class name
            // followed by any assembly suffix still matches. Checks run in order and the first
            // match wins.
            if ( jsonObject["$type"].Value<string>().Contains("Match3.ReachScoreGoal"))
                return jsonObject.ToObject<ReachScoreGoal>(serializer);
            if ( jsonObject["$type"].Value<string>().Contains("Match3.CollectCandyGoal"))
                return jsonObject.ToObject<CollectCandyGoal>(serializer);
            if ( jsonObject["$type"].Value<string>().Contains("Match3.CollectElementGoal"))
                return jsonObject.ToObject<CollectElementGoal>(serializer);
            if (jsonObject["$type"].Value<string>().Contains("Match3.CollectSpecialBlockGoal"))
                return jsonObject.ToObject<CollectSpecialBlockGoal>(serializer);
            if (jsonObject["$type"].Value<string>().Contains("Match3.CollectCollectableGoal"))
                return jsonObject.ToObject<CollectCollectableGoal>(serializer);
            if (jsonObject["$type"].Value<string>().Contains("Match3.DestroyAllChocolateGoal"))
                return jsonObject.ToObject<DestroyAllChocolateGoal>(serializer);

            // A tag naming none of the six goal classes gives null rather than an exception.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializing a value declared as Goal through this converter throws; only reading is
            // handled.
            throw new NotSupportedException();
        }
    }
    
    [Serializable]
    public class ReachScoreGoal : Goal
    {
        public int score;

        public override bool IsComplete(GameState state)
        {
            // The check uses >=, so hitting the target exactly counts: with score 1000, a state
            // score of 1000 completes the goal.
            return state.score >= score;
        }

        public override string ToString()
        {
            return $"Reach {score} points";
        }

        public override Texture2D GetIcon()
        {
            // Score goals have no icon, so callers receive null here.
            return null;
        }

        public override int GetValue()
        {
            return score;
        }

        public override string GetDisplayText()
        {
            return score.ToString();
        }
    }

    [Serializable]
    public class CollectCandyGoal : Goal
    {
        public CandyColor candyType;
        public int amount;

        public override bool IsComplete(GameState state)
        {
            // The game state's running count for this candy color is compared with the target.
            // With amount 10, a count of 10 or more completes the goal.
            return state.collectedCandies[candyType] >= amount;
        }

        public override string ToString()
        {
            return $"Collect {amount} {candyType}";
        }

        public override Texture2D GetIcon()
        {
            // The path is Game/ plus the enum name plus "Candy". A missing asset, or an asset that
            // is not a texture, gives null through the as cast.
            return Resources.Load($"Game/{candyType}Candy") as Texture2D;
        }

        public override int GetValue()
        {
            return amount;
        }

        public override string GetDisplayText()
        {
            return amount.ToString();
        }
    }

    [Serializable]
    public class CollectElementGoal : Goal
    {
        public ElementType elementType;
        public int amount;

        public override bool IsComplete(GameState state)
        {
            // The count is looked up by element type in the state's collected-elements table and
            // compared with amount using >=.
            return state.collectedElements[elementType] >= amount;
        }

        public override string ToString()
        {
            return $"Collect {amount} {elementType}";
        }

        public override Texture2D GetIcon()
        {
            // Unlike candy icons, the path here is Game/ plus the bare enum name, with no suffix.
            return Resources.Load($"Game/{elementType}") as Texture2D;
        }

        public override int GetValue()
        {
            return amount;
        }

        public override string GetDisplayText()
        {
            return amount.ToString();
        }
    }

    [Serializable]
    public class CollectSpecialBlockGoal : Goal
    {
        public SpecialBlockType specialBlockType;
        public int amount;

        public override bool IsComplete(GameState state)
        {
            // Same >= rule as the other collect goals, applied to the state's special-block
            // counts.
            return state.collectedSpecialBlocks[specialBlockType] >= amount;
        }

        public override string ToString()
        {
            return $"Collect {amount} {specialBlockType}";
        }

        public override Texture2D GetIcon()
        {
            return Resources.Load($"Game/{specialBlockType}") as Texture2D;
        }

        public override int GetValue()
        {
            return amount;
        }

        public override string GetDisplayText()
        {
            return amount.ToString();
        }
    }

    [Serializable]
    public class CollectCollectableGoal : Goal
    {
        public CollectableType collectableType;
        public int amount;

        public override bool IsComplete(GameState state)
        {
            // Same >= rule, applied to the state's collectable counts keyed by collectableType.
            return state.collectedCollectables[collectableType] >= amount;
        }

        public override string ToString()
        {
            return $"Collect {amount} {collectableType}";
        }

        public override Texture2D GetIcon()
        {
            return Resources.Load($"Game/{collectableType}") as Texture2D;
        }

        public override int GetValue()
        {
            return amount;
        }

        public override string GetDisplayText()
        {
            return amount.ToString();
        }
    }

    [Serializable]
    public class DestroyAllChocolateGoal : Goal
    {
        public override bool IsComplete(GameState state)
        {
            // Completion comes from a single flag on the state rather than from a count.
            return state.destroyedAllChocolates;
        }

        public override string ToString()
        {
            return $"Destroy all chocolate";
        }

        public override Texture2D GetIcon()
        {
            return Resources.Load("Game/Chocolate") as Texture2D;
        }

        public override int GetValue()
        {
            // Returns -1 where the other goals return a target count, because this goal has no
            // amount field. GetDisplayText shows "All" instead of a number.
            return -1;
        }

        public override string GetDisplayText()
        {
            return "All";
        }
    }
}
