using System;
using System.Linq;
using GameServer;
using Host;
using Match3;
using UnityEngine;
using Xunit;
using static MenuTests;

/// <summary>
/// The local notifications (NotificationManager in the boot prefab) as the host pauses, resumes
/// and stops the game, read back from the LocalNotification stand-in; and the lives
/// (Match3.LivesSystem, made as a scene would once the boot has made PuzzleMatchManager), whose
/// count and deadline persist in PlayerPrefs across restarts. The lives count down in frames of
/// one second.
/// </summary>
public class NotificationLivesTests : GameRunTests
{
    // The scheduled notifications as "id delay title", in id order.
    static string[] Scheduled()
    {
        return LocalNotification.Pending.OrderBy(n => n.Id).Select(n => n.Id + " " + n.Delay + " " + n.Title).ToArray();
    }

    static void Seconds(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Frame(1f);
        }
    }

    TimeSpan left;
    int lives = -1;

    // Boots (again) and makes the lives as a scene would; its callbacks keep what a header shows.
    LivesSystem BootWithLives()
    {
        BootTests.Boot(data);
        var system = new GameObject("Lives").AddComponent<LivesSystem>();
        Frames(1);
        system.Subscribe((t, n) => { left = t; lives = n; }, n => { left = TimeSpan.Zero; lives = n; });
        return system;
    }

    [Fact]
    public void ANewPlayerLeavingDuringTheTutorialIsRemindedToFinishItInAnHour()
    {
        BootTests.Boot(data);
        Assert.Empty(LocalNotification.Pending);

        Player.Stop();
        LocalNotification.Notification reminder = Assert.Single(LocalNotification.Pending);
        Assert.Equal("0 01:00:00 Almost there", Scheduled()[0]);
        Assert.Equal("Finish your training to open the hospital.", reminder.Message);
    }

    [Fact]
    public void AfterTheTutorialAPauseSchedulesTheDailyRemindersAndEnergyFullAndAResumeCancelsThem()
    {
        using (new ServerTime.FreezeGun(new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc)))
        {
            PuzzlePlayTests.BootToMap(data);
            Engine.SendToAll("OnApplicationPause", true);
            // Energy is full: no energy reminder.
            Assert.Equal(new[] { "0 1.00:00:00 Patients are waiting", "1 2.00:00:00 The hospital needs you" }, Scheduled());

            int cancelled = LocalNotification.Cancelled.Length;
            Engine.SendToAll("OnApplicationPause", false);
            Assert.Empty(LocalNotification.Pending);
            Assert.Equal(Enumerable.Range(0, 10), LocalNotification.Cancelled.Skip(cancelled));

            Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(StaticCurrencies.Energy, -2));
            Assert.False(GenericPopupScreen.Instance.isShown);
            Player.Stop();
            Assert.Equal(new[] { "0 1.00:00:00 Patients are waiting", "1 2.00:00:00 The hospital needs you", "2 00:20:00 Energy full" }, Scheduled());
        }
    }

    [Fact]
    public void ALostLifeComesBackAfterItsCountdownWhichOutlivesARestartAndARefillCostsCoins()
    {
        LivesSystem system = BootWithLives();
        PlayerPrefs.SetInt("num_coins", 250);
        system.RefillLives();
        Assert.Equal(5, lives);
        Assert.Equal(150, PlayerPrefs.GetInt("num_coins"));

        system.RemoveLife();
        system.RemoveLife();
        Assert.Equal(3, PlayerPrefs.GetInt("num_lives"));
        Seconds(1799);
        Assert.Equal((TimeSpan.FromSeconds(1), 3), (left, lives));
        Seconds(1);
        // The next life's countdown starts anew.
        Assert.Equal((TimeSpan.FromSeconds(1800), 4), (left, lives));
        Seconds(600);

        Player.Stop();
        system = BootWithLives();
        Assert.Equal(4, lives);
        Assert.InRange(left.TotalSeconds, 1199, 1200);
        Seconds((int)left.TotalSeconds);
        Assert.Equal((TimeSpan.Zero, 5), (left, lives));
        Assert.False(GenericPopupScreen.Instance.isShown);

        Player.Stop();
        BootWithLives();
        Assert.Equal((TimeSpan.Zero, 5), (left, lives));
    }

    [Fact]
    public void TimeAwayPastTheDeadlineGivesALifePerIntervalUpToTheMaximum()
    {
        BootTests.Boot(data);
        PlayerPrefs.SetInt("num_lives", 1);
        PlayerPrefs.SetString("next_life_time", DateTime.Now.AddSeconds(-4000).ToBinary().ToString());
        Player.Stop();
        // One life at the deadline and one per 1800 s since; 1400 s left of the interval under way.
        BootWithLives();
        Assert.Equal(4, lives);
        Assert.InRange(left.TotalSeconds, 1399, 1400);

        PlayerPrefs.SetString("next_life_time", DateTime.Now.AddSeconds(-4000).ToBinary().ToString());
        Player.Stop();
        BootWithLives();
        Assert.Equal((TimeSpan.Zero, 5), (left, lives));
        Assert.Equal(5, PlayerPrefs.GetInt("num_lives"));
    }
}
