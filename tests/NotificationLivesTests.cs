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
}
