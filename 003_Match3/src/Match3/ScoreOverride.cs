/*
 * Defines score overrides read from JSON: an abstract base holding a score, and two subclasses
 * keyed by a tile score type or an element type. ScoreOverrideConverter handles values declared as
 * the base type and picks the subclass by the "$type" tag.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Match3
{
    #region Live ops data structure

    [Serializable]
    public abstract class ScoreOverride
    {
        public int score;
    }

    public class ScoreOverrideConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matching only the exact base type keeps the nested ToObject calls for the subclasses
            // from re-entering this converter.
            return objectType == typeof(ScoreOverride);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // The tag names the type with its assembly, as the reader resolves it; any other tag
            // makes the converter return null instead of throwing.
            if (jsonObject["$type"].Value<string>().Contains("Match3.TileScore"))
                return jsonObject.ToObject<TileScore>(serializer);
            if (jsonObject["$type"].Value<string>().Contains("Match3.ElementScore"))
				return jsonObject.ToObject<ElementScore>(serializer);

            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializing a value declared as ScoreOverride through this converter throws; only
            // reading is supported.
            throw new NotSupportedException();
        }
    }

    [Serializable]
    public class TileScore : ScoreOverride
    {
        public TileScoreType type;

        public override string ToString()
        {
            // Prints the type name, a colon, then the score, e.g. "<type>: 50" for a score of 50.
            return $"{type}: {score}";
        }
    }

    [Serializable]
    public class ElementScore : ScoreOverride
    {
        public ElementType type;
        
        public override string ToString()
        {
            return $"{type}: {score}";
        }
    }
    
    #endregion
}
