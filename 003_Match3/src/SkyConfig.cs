/*
 * Holds shared configuration strings as mutable static fields, so other code can reassign them.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public static class SkyConfig
{
    public static string sport = "puzzlehospital";
    public static string gameID = "YOUR_GAME_ID";
    public static string cdnHost = "http://cdn.example/";
}
