/*
 * Writes a two-item Tuple as a two-element JSON array and reads one back.
 */
using System;
using Newtonsoft.Json;

public class TupleConverter<T1, T2> : JsonConverter
{
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}

		// Example: Tuple("doc", 2) is written as ["doc",2].
		Tuple<T1, T2> theTuple = (Tuple<T1, T2>)value;
		writer.WriteStartArray();
		serializer.Serialize(writer, theTuple.Item1);
		serializer.Serialize(writer, theTuple.Item2);
		writer.WriteEndArray();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// Expects the reader on the array start. Each Read moves to the next token, and
		// Convert.ChangeType turns the raw value into the item type, such as a JSON integer read
		// as long into int. The last Read leaves the reader on the array end.
		reader.Read();
		T1 item1 = (T1) Convert.ChangeType(reader.Value, typeof(T1));
		reader.Read();
		T2 item2 = (T2) Convert.ChangeType(reader.Value, typeof(T2));
		reader.Read();

		return Tuple.Create(item1, item2);
	}

	public override bool CanConvert(Type objectType)
	{
		return typeof(Tuple<T1, T2>).IsAssignableFrom(objectType);
	}
}
