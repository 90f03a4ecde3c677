/*
 * Json.NET converter that writes a TimeSpan as its default string form and reads it back with
 * TimeSpan.Parse, so one day two hours is stored as "1.02:00:00".
 */
using System;
using Newtonsoft.Json;

public class TimeSpanConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null) { writer.WriteNull(); return; }
        var tspan = (TimeSpan)value;
        writer.WriteValue(tspan.ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        return TimeSpan.Parse((string)reader.Value);
    }

    public override bool CanConvert(Type objectType)
    {
        // Accepts TimeSpan and any type assignable to it.
        return typeof(TimeSpan).IsAssignableFrom(objectType);
    }
}
