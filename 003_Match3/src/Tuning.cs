/*
 * Static access point for the tuning assets. Init loads five assets from Resources under Tuning/
 * and creates a new GameplayAudioEvents. Until Init runs, every property is null. A missing asset
 * leaves its property null, and an asset of another type makes the cast throw.
 */
using UnityEngine;

public static class Tuning
{
    public static GameTuning game { get; private set; }
    public static CardTuning cards { get; private set; }
    public static UIVisualTuning uiVisual { get; private set; }
    public static EmoteTuning emotes { get; private set; }

    public static CrateVisualTuning crateVisual { get; private set; }

    public static GameplayAudioEvents gameplayAudioEvents { get; private set; }

    public static void Init()
    {
        game = (GameTuning)Resources.Load("Tuning/GameTuning");
        cards = (CardTuning)Resources.Load("Tuning/CardTuning");
        uiVisual = (UIVisualTuning)Resources.Load("Tuning/UIVisualTuning");
        emotes = (EmoteTuning)Resources.Load("Tuning/EmoteTuning");
        crateVisual = (CrateVisualTuning)Resources.Load("Tuning/CrateVisualTuning");
        gameplayAudioEvents = new GameplayAudioEvents();
    }
}
