/*
 * Checks that the game's analytics calls reach the Android SDK object by reading
 * AndroidJavaObject.Journal, the record of Java calls made. Each test notes the journal length,
 * makes calls, then polls the journal from that point with CallsAfter, following calls onto the
 * objects that earlier calls returned, until enough calls appear or ten seconds pass. The
 * worker-backed Helios wrapper is compared call by call with the direct _Helios wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using _JalnoVo;
using dortelor.game;
using GameServer;
using JalnoVo;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    const string HeliosClass = "com.mirorex.libjalnovo.Helios";

    /// <summary>
    /// xUnit makes a new instance for each test, so the build config is loaded before every test;
    /// the session test compares against its values.
    /// </summary>
    public AnalyticsTests()
    {
        BuildConfig.Load();
    }

    // "Target.Method(args)", the target named by the last part of its class name: a call's
    // result is named after the call that returned it.
    static string Describe(AndroidJavaObject.JavaCall call)
    {
        // Keeps the text after the last dot, e.g. com.mirorex.libjalnovo.Helios gives Helios; a
        // name with no dot gives -1 + 1 = 0 and stays whole. Array arguments are joined with '|'
        // and null is written as null.
        var target = call.Target.ClassName.Substring(call.Target.ClassName.LastIndexOf('.') + 1);
        var args = call.Args.Select(a => a is Array ? string.Join("|", ((Array)a).Cast<object>()) : a ?? "null");
        return target + "." + call.Method + "(" + string.Join(",", args) + ")";
    }

    // Waits for the worker thread until `done`: the calls made after journal entry `start`
    // (constructions left out) on `root` and the objects its calls returned, or on any object if
    // root is null.
    internal static List<string> CallsAfter(int start, Func<List<string>, bool> done, AndroidJavaObject root = null)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            // Rebuilt on every poll because the journal keeps growing. A result joins the set as
            // soon as its call is seen, so chains such as newEvent(...).addParameter(...).record()
            // are followed in journal order.
            var reached = new HashSet<AndroidJavaObject> { root };
            var calls = new List<string>();
            foreach (var call in AndroidJavaObject.Journal.Skip(start).Where(c => c.Method != "new"))
            {
                if (root == null || reached.Contains(call.Target))
                {
                    reached.Add(call.Result);
                    calls.Add(Describe(call));
                }
            }
            // On timeout the partial list is returned, so an assertion fails showing what arrived
            // instead of hanging.
            if (done(calls) || DateTime.UtcNow > deadline)
            {
                return calls;
            }
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void TutorialStepPuzzleStartAndCommandsReachTheNativeSdkInOrder()
    {
        // Opens the session first, so that its own calls come before `start`.
        var warmUp = AndroidJavaObject.Journal.Length;
        Analytics.tutorialStart();
        CallsAfter(warmUp, c => c.Contains("ftueStep.record()"));
        var start = AndroidJavaObject.Journal.Length;
        var commands = ServerHelper.NewPlayer(out _);

        Analytics.tutorialStep(TutorialStep.MatchBlocksIntro);
        var startPuzzle = new CommandApi.StartPuzzle(1);
        commands.Execute(startPuzzle);
        Analytics.LogCommand(startPuzzle);
        Analytics.startPuzzle();
        var endPuzzle = new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 3);
        Analytics.LogCommand(endPuzzle, commands.Execute(endPuzzle));
        Analytics.endPuzzle();

        Assert.Equal(new[]
        {
            "Helios.ftueStep(MatchBlocksIntro)", "ftueStep.record()",
            "Helios.newEvent(command,null)", "newEvent.addParameter(name,StartPuzzle)", "addParameter.record()",
            "Helios.missionStart(Level_1)", "missionStart.record()",
            "Helios.newEvent(command,null)", "newEvent.addParameter(name,EndPuzzle)", "addParameter.addParameter(result,true)", "addParameter.record()",
            "Helios.missionEnd(Level_1)", "missionEnd.record()",
        }, CallsAfter(start, c => c.Count >= 13));
    }

    [Fact]
    public void TheSessionOpensWithTheBuildConfigAndTheDevice()
    {
        Analytics.tutorialComplete();
        var journal = AndroidJavaObject.Journal;
        // Searches the whole journal rather than from a start index, so this is the first Helios
        // construction in the process, whichever test made it.
        var native = journal.First(c => c.Method == "new" && c.Target.ClassName == HeliosClass);

        Assert.Equal(new object[] { BuildConfig.HeliosAppId, BuildConfig.HeliosApiKey }, native.Args.Take(2));
        Assert.Equal(new[]
        {
            $"Helios.configureDevice({SystemInfo.deviceUniqueIdentifier},{SystemInfo.deviceModel},{SystemInfo.operatingSystem},Android,null,False)",
            "Helios.gameLaunch()",
        }, CallsAfter(0, c => c.Count >= 2, native.Target).Take(2));
    }

    // The same calls on the wrapper (_Helios, or Helios through the worker) given.
    static void MakeCalls(dynamic helios)
    {
        helios.configureDevice("id", "model", "os", "vendor", "ad", true);
        helios.newEvent("e", "i").addParameter("a", 1).addParameter("b", "x").addTransaction("buy", "sword", -5, 95)
            .addPurchase("pack", 1.99, "EUR").addScoreChange(2, 12).addPremiumCurrencyChange(3, 13).addRegularCurrencyChange(4, 14).record();
        helios.progression("p", "t", 3, 10, 2).record();
        helios.userLevelUp(5, 4).record();
        helios.purchaseIap("sku", 7).record();
        helios.uiClick("view", "button").record();
        helios.newUser("u");
        helios.flushCache();
    }

    [Fact]
    public void TheWorkerMakesTheCallsOfTheDirectPathWithEveryArgumentInItsSlot()
    {
        var direct = new AndroidJavaObject(HeliosClass);
        var start = AndroidJavaObject.Journal.Length;
        MakeCalls(new _Helios(direct));
        // done accepts the first poll, so only the calls already in the journal are taken.
        var expected = CallsAfter(start, c => true, direct);

        start = AndroidJavaObject.Journal.Length;
        MakeCalls(new Helios("app", "key"));
        // The last Helios construction after start belongs to the new wrapper; its calls and those
        // on its results are the ones compared.
        var native = AndroidJavaObject.Journal.Skip(start).Last(c => c.Method == "new" && c.Target.ClassName == HeliosClass).Target;

        // configureDevice gives 1, the newEvent chain gives 9 (newEvent, two addParameter, five
        // more adds, record), then progression, userLevelUp, purchaseIap and uiClick give 2 each,
        // and newUser and flushCache 1 each, making 20; index 9 is the chain's record().
        Assert.Equal(20, expected.Count);
        Assert.Equal("Helios.newEvent(e,i)", expected[1]);
        Assert.Equal("addRegularCurrencyChange.record()", expected[9]);
        Assert.Equal(expected, CallsAfter(start, c => c.Count >= expected.Count, native));
    }
}
