using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameServer;
using Xunit;

// ServerTime.FreezeGun is process-wide, so tests that freeze the clock must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reads the server tuning as TuningLoader does (one file per TuningData property, through
/// TuningDeserializer), merges the cards of CardTuning into it as GameServerManager.InitGameServer
/// does, and starts a new player the way GameServerManager does.
/// </summary>
public static class ServerHelper
{
    public static readonly string Root = Host.Player.FindCheckout();

    static readonly Lazy<TuningData> tuning = new Lazy<TuningData>(LoadTuning);

    public static TuningData Tuning => tuning.Value;

    static TuningData LoadTuning()
    {
        var tuningData = new TuningData();
        foreach (var property in typeof(TuningData).GetProperties())
        {
            var text = File.ReadAllText(Path.Combine(Root, "003_Match3/Resources/server_tuning", property.Name + ".json"));
            var deserializer = (TuningDocDeserializer)Activator.CreateInstance(typeof(TuningDeserializer<>).MakeGenericType(property.PropertyType));
            deserializer.Call(text);
            property.SetValue(tuningData, deserializer.data);
        }
        string dataPath = UnityEngine.Application.dataPath;
        UnityEngine.Application.dataPath = Root;
        global::Tuning.Init();
        UnityEngine.Application.dataPath = dataPath;
        typeof(GameServerManager).GetMethod("MergeWithUnityTuning", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(GameServerManager)), new object[] { tuningData });
        return tuningData;
    }

    public static CommandSystem NewPlayer(out GameStateData gs, int seed = 7)
    {
        gs = GameStateData.CreateEmpty();
        var commands = new CommandSystem(gs, CommandContext.Create(seed, Tuning));
        commands.Execute(new CommandApi.CreateNewGameState());
        return commands;
    }
}
