/*
 * Builds a TuningData by filling each public property from a JSON text asset in Resources named
 * after that property. A generic deserializer is created for each property type through
 * reflection, and its result is assigned back onto the property.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using StringBuilder = System.Text.StringBuilder;
using Archon.SwissArmyLib.Utils;
using AnimationCurve = UnityEngine.AnimationCurve;
using Object = UnityEngine.Object;
using GameServer;
using Archon.SwissArmyLib.Automata;

public static class TuningLoader
{
    public static string tuningPath;

    public static TuningData LoadAllTuningData()
    {
        var tuningData = new TuningData();

        var properties = tuningData.GetType().GetProperties();
        foreach (var item in properties)
        {
            var name = item.Name;
            var type = item.PropertyType;

            // A property named cards would load the asset at server_tuning/cards.
            var textAsset = Resources.Load<TextAsset>(string.Format("{0}/{1}", "server_tuning", name));
            // Closing the generic over the property type makes the JSON deserialize straight into
            // that type.
            var docDeserializer = (TuningDocDeserializer)Activator.CreateInstance(typeof(TuningDeserializer<>).MakeGenericType(type));
            docDeserializer.Call(textAsset.text);
            // The deserialized value already has the property's type, so this conversion usually
            // passes it through unchanged.
            var data = Convert.ChangeType(docDeserializer.data, type);

            tuningData.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance).SetValue(tuningData, data, null);
        }

        return tuningData;
    }
}
