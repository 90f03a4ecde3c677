/*
 * Turns game actions into analytics events on one lazily opened Helios session. Each public method
 * builds an event, or takes a mission or tutorial event from the session, chains addParameter
 * calls onto it and records it. startPuzzle and endPuzzle reuse the mission name that the last
 * logged StartPuzzle left behind.
 */
using System.Collections.Generic;
using dortelor.game;
using GameServer;
using JalnoVo;
using Match3;
using Newtonsoft.Json;

/// <summary>
/// The game's analytics events. One session, opened by the first event, sends them through the
/// Helios SDK wrapper with the build config's app id and key.
/// </summary>
public static class Analytics
{
    /// <summary>
    /// Null until the first event; Session then creates it and keeps it for the rest of the
    /// process.
    /// </summary>
    private static Helios _helios;

    /// <summary>
    /// Names the puzzle's mission; set from the StartPuzzle command, which is logged before
    /// startPuzzle is called.
    /// </summary>
    private static string _missionId;

    private static Helios Session
    {
        get
        {
            // The first use opens the session, sending configureDevice and gameLaunch before
            // whatever event triggered it.
            if (_helios == null)
            {
                _helios = new Helios(BuildConfig.HeliosAppId, BuildConfig.HeliosApiKey);
                _helios.configureDevice();
                _helios.gameLaunch();
            }
            return _helios;
        }
    }

    public static void LogCommand(Command command)
    {
        var startPuzzle = command as CommandApi.StartPuzzle;
        if (startPuzzle != null)
        {
            // Example: levelNum 3 gives "Level_3". The name stays until the next StartPuzzle and
            // is null before the first one.
            _missionId = "Level_" + startPuzzle.levelNum;
        }
        // Every command, StartPuzzle included, is also logged as a generic event whose name
        // parameter is the command's runtime class name.
        NewEvent("command").addParameter("name", command.GetType().Name).record();
    }

    public static void LogCommand<T>(ResultCommand<T> command, T result)
    {
        // The result is sent as a JSON string. For example, a result of 5 becomes "5" and a null
        // result becomes "null".
        NewEvent("command").addParameter("name", command.GetType().Name)
            .addParameter("result", JsonConvert.SerializeObject(result)).record();
    }

    public static void startPuzzle()
    {
        Session.missionStart(_missionId).record();
    }

    public static void endPuzzle()
    {
        Session.missionEnd(_missionId).record();
    }

    public static void doctorSkillCharged(int levelNum, int movesLeft, string doctorId, BoosterType skillType)
    {
        DoctorSkillEvent("doctorSkillCharged", levelNum, movesLeft, doctorId, skillType).record();
    }

    public static void doctorSkillUsed(int levelNum, int movesLeft, string doctorId, BoosterType skillType, int tileIndex = -1)
    {
        // tileIndex stays -1 when the caller gives no tile.
        DoctorSkillEvent("doctorSkillUsed", levelNum, movesLeft, doctorId, skillType).addParameter("tileIndex", tileIndex).record();
    }

    public static void tutorialStart()
    {
        // The start is an ftue step named Start. Later steps use their TutorialStep names, such as
        // SkillIntro.
        Session.ftueStep("Start").record();
    }

    public static void tutorialStep(TutorialStep step)
    {
        Session.ftueStep(step.ToString()).record();
    }

    public static void tutorialComplete()
    {
        Session.tutorialComplete().record();
    }

    public static void viewedNewDoctor(string doctorId)
    {
        NewEvent("viewedNewDoctor").addParameter("doctorId", doctorId).record();
    }

    public static void doctorLevelUp(string doctorId, int level, CurrencyDict price)
    {
        Event e = NewEvent("doctorLevelUp").addParameter("doctorId", doctorId).addParameter("level", level);
        AddAmounts(e, price).record();
    }

    public static void equipDoctor(string doctorId)
    {
        NewEvent("equipDoctor").addParameter("doctorId", doctorId).record();
    }

    public static void openLootBox(RewardItem rewardItem)
    {
        Event e = AddAmounts(NewEvent("openLootBox"), rewardItem.Currency);
        if (rewardItem.Doctors != null)
        {
            foreach (var doctor in rewardItem.Doctors)
            {
                // Each doctor becomes a parameter named by its id, with Item2 as the value.
                e.addParameter(doctor.Item1, doctor.Item2);
            }
        }
        e.record();
    }

    private static Event NewEvent(string name)
    {
        // Every custom event is made with a null second argument.
        return Session.newEvent(name, null);
    }

    private static Event DoctorSkillEvent(string name, int levelNum, int movesLeft, string doctorId, BoosterType skillType)
    {
        return NewEvent(name).addParameter("level", levelNum).addParameter("movesLeft", movesLeft)
            .addParameter("doctorId", doctorId).addParameter("skill", skillType.ToString());
    }

    /// <summary>
    /// Each entry becomes an int parameter keyed by its name, so {Regular: 100} adds Regular=100,
    /// and null adds nothing. Returns e so calls can be chained.
    /// </summary>
    private static Event AddAmounts(Event e, IDictionary<string, int> amounts)
    {
        if (amounts != null)
        {
            foreach (var amount in amounts)
            {
                e.addParameter(amount.Key, amount.Value);
            }
        }
        return e;
    }
}
