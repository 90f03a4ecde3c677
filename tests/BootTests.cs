/*
 * Test bases and boot tests that run the game through the host's own start, each test in a
 * persistent-data folder of its own. A test class's Dispose destroys every engine object, empties
 * the event manager's static listener tables through reflection and deletes the folder, so no
 * state carries into the next test. Boot starts the player on the checkout and steps frames until
 * the master scene is active, and the play-level base builds on it through the puzzle helpers. The
 * boot tests check the completion event, saving on pause and reloading, reset, a duplicate manager
 * prefab, path and build-config fallbacks and the log hook.
 */
using System;
using System.IO;
using System.Linq;
using dortelor.game;
using GameEvents;
using GameServer;
using Host;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A test that runs the game in a persistent-data folder of its own; the objects, coroutines,
/// tweens and event listeners it leaves go when it ends, and so does the folder.
/// </summary>
public abstract class GameRunTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own GUID-named folder and
    /// no two tests share a save.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Objects go first, then the listener tables are cleared.
        Engine.DestroyAll();
        // As in a new program, no listener is left: a destroyed board would still take the next board's events.
        foreach (string field in new[] { "delegates", "delegateLookup" })
        {
            ((System.Collections.IDictionary)typeof(EventManager).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        }
        // A test that never booted may not have created the folder.
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }
}

/// <summary>A test that plays a level: the match screen and its board.</summary>
public abstract class PlayedLevelTests : GameRunTests
{
    protected static MatchGameScreen Match { get { return MatchGameScreen.Instance; } }

    protected static GameBoard Board { get { return MatchGameScreen.Instance.gameBoard; } }

    /// <summary>Boots, unlocks the levels through the debug screen and opens the level, seeded.</summary>
    protected void Open(int levelNum, int seed)
    {
        // The levels are unlocked before one is opened, and the board is seeded only once its
        // level is open.
        PuzzlePlayTests.BootToMap(data, "UnlockAllLevelsButton");
        PuzzlePlayTests.OpenLevel(levelNum);
        PuzzlePlayTests.SeedBoard(seed);
    }
}

/// <summary>
/// The program's start through the host's own steps (Host.Player), in a fresh persistent-data
/// folder per test.
/// </summary>
public class BootTests : GameRunTests
{
    // Starts the player and runs frames until the master scene is loaded.
    public static int Boot(string persistentData)
    {
        // Leftovers from an earlier boot in the same test, as after Player.Stop, are removed
        // before the player starts again.
        Engine.DestroyAll();
        Player.Start(Player.FindCheckout(), persistentData);
        int frames = 0;
        // At most 10 frames are stepped, so a return of 10 can mean the master scene was never
        // reached; callers that care check the scene themselves.
        while (SceneManager.GetActiveScene().name != Player.MasterScene && frames < 10)
        {
            Player.Frame();
            frames++;
        }
        return frames;
    }

    [Fact]
    public void TheBootReachesTheMasterSceneWithANewPlayer()
    {
        bool complete = false;
        // The listener is added before booting so it hears the completion event raised during the
        // boot, and the finally removes it even if the boot throws.
        EventManager.EventDelegate<BootCompleteEvent> onComplete = (e, t) => complete = true;
        EventManager.AddListener(onComplete);
        try
        {
            Boot(data);
        }
        finally
        {
            EventManager.RemoveListener(onComplete);
        }

        Assert.True(complete);
        Assert.Equal("Master", SceneManager.GetActiveScene().name);
        Assert.True(GameServerManager.IsReady);
        var api = GameServerManager.Instance.GetGameStateApi();
        // A new player starts with the tuning's regular start currency.
        Assert.Equal(GameServerManager.Tuning.userConfig.StartCurrency[StaticCurrencies.Regular], api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.True(BootManager.Instance != null && GameManager.Instance != null);
    }

    [Fact]
    public void PausingSavesTheGameAndTheNextBootLoadsIt()
    {
        Boot(data);
        var result = GameServerManager.Instance.GetGameStateApi().ExecuteCommand(new CommandApi.UpdatePlayerName("Kept"));
        Assert.True(result.success);

        // The pause message goes to every object; the save lands in the folder's
        // server/gamestate0.json.
        Engine.SendToAll("OnApplicationPause", true);
        string saved = Path.Combine(data, "server", "gamestate0.json");
        Assert.Contains("Kept", File.ReadAllText(saved));

        // The second boot reads the same folder, so the name can only come from the saved file.
        Player.Stop();
        Boot(data);
        Assert.Equal("Kept", GameServerManager.Instance.GetGameStateApi().User.GetName());
    }

    [Fact]
    public void AfterAResetCallersWorkOnTheStateThatIsSaved()
    {
        Boot(data);
        var server = GameServerManager.Instance;
        server.GetGameStateApi().ExecuteCommand(new CommandApi.UpdatePlayerName("Before"));

        // After the reset, the command and Save must act on the same new state for "After" to
        // reach the file.
        server.ResetData();
        server.GetGameStateApi().ExecuteCommand(new CommandApi.UpdatePlayerName("After"));
        server.Save();

        Assert.Contains("After", File.ReadAllText(Path.Combine(data, "server", "gamestate0.json")));
    }

    [Fact]
    public void ASecondManagerPrefabIsDestroyedAndTheFirstStays()
    {
        Boot(data);
        BootManager first = BootManager.Instance;

        var second = UnityEngine.Object.Instantiate(Resources.Load<BootManager>("Views/BootManager"));
        Player.Frame();

        // Unity's == is true for a destroyed object, so this checks that the second copy was
        // destroyed within one frame.
        Assert.True(second == null);
        Assert.Same(first, BootManager.Instance);
        Assert.True(GameServerManager.IsReady);
    }

    [Fact]
    public void APathWithoutSeparatorsFallsBackToTheDirectorySeparator()
    {
        Application.temporaryCachePath = "cache";
        try
        {
            Assert.Equal(Path.DirectorySeparatorChar, dortelor.tech.FileUtil.GetPathSeparator());
        }
        finally
        {
            // Restored so later tests do not see the relative cache path.
            Application.temporaryCachePath = null;
        }
    }

    [Fact]
    public void BuildConfigComesFromStreamingAssetsOrDefaults()
    {
        Application.streamingAssetsPath = Path.Combine(Player.FindCheckout(), "003_Match3", "StreamingAssets");
        BuildConfig.Load();
        Assert.Equal("local-dev-app", BuildConfig.HeliosAppId);
        Assert.True(BuildConfig.IsDevBuild);

        // An empty folder holds no build config, so Load falls back to its defaults.
        Application.streamingAssetsPath = data;
        Directory.CreateDirectory(data);
        BuildConfig.Load();
        Assert.Equal("see buildconfig.json", BuildConfig.HeliosAppId);
    }

    static bool LogHooked()
    {
        // Reads the static log delegate to check for a GameManager HandleLog handler.
        var field = typeof(Application).GetField("logMessageReceived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var hooks = (Delegate)field.GetValue(null);
        return hooks != null && hooks.GetInvocationList().Any(d => d.Target is GameManager && d.Method.Name == "HandleLog");
    }

    [Fact]
    public void ADevBuildSendsLoggedErrorsToTheGameManagerUntilItIsDestroyed()
    {
        Boot(data);
        Assert.True(LogHooked());

        Player.Stop();
        Assert.False(LogHooked());
    }
}

public class EventManagerTests
{
    [Fact]
    public void AListenerGetsOnlyItsEventTypeUntilItIsRemoved()
    {
        int paused = 0, focused = 0;
        EventManager.EventDelegate<ApplicationPaused> onPaused = (e, t) => paused++;
        EventManager.EventDelegate<ApplicationFocused> onFocused = (e, t) => focused++;
        EventManager.AddListener(onPaused);
        EventManager.AddListener(onFocused);

        EventManager.Raise(new ApplicationPaused(true, 1f));
        EventManager.RemoveListener(onPaused);
        EventManager.Raise(new ApplicationPaused(false, 1f));
        EventManager.RemoveListener(onFocused);
        // Removed through its handle, then added again, a listener hears again.
        EventManager.AddListener(onPaused).Remove();
        EventManager.AddListener(onPaused);
        EventManager.Raise(new ApplicationPaused(true, 1f));
        EventManager.RemoveListener(onPaused);

        // Traced: the first raise counts 1, the raise after removal counts none, the handle's
        // Remove undoes its add, and the last raise counts 2; no focus event is raised, so focused
        // stays 0.
        Assert.Equal(2, paused);
        Assert.Equal(0, focused);
    }
}
