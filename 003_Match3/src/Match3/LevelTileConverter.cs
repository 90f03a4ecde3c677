/*
 * Reads polymorphic LevelTile values from JSON. Each object is loaded whole, and its "$type"
 * string picks the concrete tile class to deserialize into, using the same serializer. Only
 * reading is supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Match3
{
    public class LevelTileConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(LevelTile);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject item = JObject.Load(reader);

            // The "$type" value is matched as a substring, so a longer assembly-qualified name
            // still matches. The first matching branch wins.
            if (item["$type"].Value<string>().Contains("Match3.CandyTile"))
            {
                return item.ToObject<CandyTile>(serializer);
            }

            else if (item["$type"].Value<string>().Contains("Match3.SpecialCandyTile"))
            {
                return item.ToObject<SpecialCandyTile>(serializer);
            }

            else if (item["$type"].Value<string>().Contains("Match3.SpecialBlockTile"))
            {
                return item.ToObject<SpecialBlockTile>(serializer);
            }            

            else if (item["$type"].Value<string>().Contains("Match3.CollectableTile"))
            {
                return item.ToObject<CollectableTile>(serializer);
            }            

            else if (item["$type"].Value<string>().Contains("Match3.HoleTile"))
            {
                return item.ToObject<HoleTile>(serializer);
            }
            
            // A "$type" that names none of the five tile classes yields null rather than an error.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing is unsupported, so this converter can only be used for reading.
            throw new NotSupportedException();
        }
    }
}
