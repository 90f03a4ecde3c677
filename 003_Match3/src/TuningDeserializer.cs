/*
 * A non-generic base lets a type chosen at runtime be deserialized through Call, with the result
 * read back as an object from data.
 */
using GameServer;
using Newtonsoft.Json;

public class TuningDocDeserializer
{
    public object data;

    public virtual void Call(string jsonString)
    {
    }
}

public class TuningDeserializer<T> : TuningDocDeserializer
{
    public override void Call(string jsonString)
    {
        // Uses the shared reader settings so every tuning document is read the same way.
        data = JsonConvert.DeserializeObject<T>(jsonString, SerializerSettings.ReaderSettings);
    }
}
