/*
 * Debug menu whose button handlers each build a debug command and run it through the shared game
 * state, or act on the menu manager and game server. Device info is rebuilt on every open and can
 * be copied to the clipboard. Charging all doctor skills is deferred: a coroutine waits until this
 * menu is hidden, then charges the match screen, and a stored coroutine id keeps repeated presses
 * from queuing a second run until the menu closes.
 */
using System.Collections;
using Archon.SwissArmyLib.Automata;
using Archon.SwissArmyLib.Coroutines;
using GameServer;
using MenuSystem;
using TMPro;
using UnityEngine;

using static GameServer.TuningAccessors;
using GameEvents;
using static GameServer.CommandApi;

public class DebugScreen : GameMenu<DebugScreen>
{
    [SerializeField]
    private TMP_Text deviceInfoText;

    /// <summary>
    /// Non-null while a charge-all presentation has been started during this opening of the menu;
    /// blocks further starts.
    /// </summary>
    private int? chargeAllSkillsPresentationCoroutineId = null;

    public static void Show()
    {
        Open();
    }

    public static void Hide()
    {
        Close();
    }

    protected override void OnFirstOpen()
    {
        base.OnFirstOpen();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        // Refreshed on each open rather than once, so the text reflects the current identifiers.
        deviceInfoText.text = GetDeviceInfoText();
    }

    protected override void OnClose()
    {
        base.OnClose();
        // Clearing the id lets the charge-all button start a presentation again after the menu is
        // reopened.
        chargeAllSkillsPresentationCoroutineId = null;
    }

    public void OnDebugResetData()
    {
        GameServerManager.Instance.ResetData();
    }

    private string GetDeviceInfoText()
    {
        // Two lines: Unity's device identifier and the tracker's device id; the clipboard copy
        // uses the same text.
        return $"device id: {SystemInfo.deviceUniqueIdentifier}\nKochava id: {Kochava.Tracker.GetDeviceId()}";
    }

    public void CopyDeviceInfoToClipboard()
    {
        GUIUtility.systemCopyBuffer = GetDeviceInfoText();
    }

    public void OnDebugSkipTutorial()
    {
        var cmd = new Debug_CompleteTutorial();
        Instance.gamestate.ExecuteCommand(cmd);
    }

    public void OnDebugUnlockAllLevels()
    {
        var cmd = new Debug_UnlockAllLevels();
        Instance.gamestate.ExecuteCommand(cmd);
    }
    /// <summary>
    /// Zero or negative amounts are ignored, so no command runs; the other currency handlers below
    /// follow the same rule with their own currency key.
    /// </summary>
    public void OnDebugAddEnergy(int amount)
    {
        if (amount > 0)
        {
            var cmd = new Debug_AddCurrency("Energy", amount);
            Instance.gamestate.ExecuteCommand(cmd);
        }
    }

    public void OnDebugGrantAllDoctors()
    {
        var cmd = new Debug_GrantAllDoctors();
        Instance.gamestate.ExecuteCommand(cmd);
    }

    public void OnDebugToggleUnlimitedMoves()
    {
    }

    IEnumerator DebugFullyChargeAllDoctorSkillsPresentation()
    {
        // Yield until this screen is closed
        yield return BetterCoroutines.WaitUntil(() => !isShown);

        var doctors = gamestate.Doctors.ActiveDeckDoctors();
        foreach (var doctorId in doctors)
        {
            var doctorDef = GameServerManager.Tuning.doctors.Doctors[doctorId];
            MatchGameScreen.Instance.ChargeDoctor(gamestate.Doctors.GetDoctorColor(doctorId), doctorDef.SkillCost);
        }
    }

    public void OnDebugFullyChargeAllDoctorSkills()
    {
        // Only one presentation per opening: later presses are ignored until OnClose resets the
        // id.
        if (!chargeAllSkillsPresentationCoroutineId.HasValue)
        {
            chargeAllSkillsPresentationCoroutineId = BetterCoroutines.Start(DebugFullyChargeAllDoctorSkillsPresentation());
        }
    }

    public void OnDebugLevelUpAllDoctorsToMax()
    {
        var gs = Instance.gamestate;
        var doctorServer = gs.Doctors;
        var ownedDoctors = doctorServer.OwnedDoctors();
        foreach (var doctorId in ownedDoctors)
        {
            // Each command raises the level by one until the server reports the maximum, so a
            // doctor at level 3 with a maximum of 5 runs two commands; the loop ends only if each
            // command advances the level.
            while (!doctorServer.IsDoctorAtMaxLevel(doctorId))
            {
                var cmd = new Debug_LevelChangeDoctor(doctorId, 1);
                gs.ExecuteCommand(cmd);
            }
        }
    }

    public void OnDebugAddRegular(int amount)
    {
        if (amount > 0)
        {
            var cmd = new Debug_AddCurrency("Regular", amount);
            Instance.gamestate.ExecuteCommand(cmd);
        }
    }
    public void OnDebugAddUpgradeA(int amount)
    {
        if (amount > 0)
        {
            var cmd = new Debug_AddCurrency("UpgradeA", amount);
            Instance.gamestate.ExecuteCommand(cmd);
        }
    }
    public void OnDebugAddUpgradeB(int amount)
    {
        if (amount > 0)
        {
            var cmd = new Debug_AddCurrency("UpgradeB", amount);
            Instance.gamestate.ExecuteCommand(cmd);
        }
    }
    public void OnDebugAddGachaToken(int amount)
    {
        if (amount > 0)
        {
            var cmd = new Debug_AddCurrency("GachaToken", amount);
            Instance.gamestate.ExecuteCommand(cmd);
        }
    }

    public void OnDebugToggleScreenshotMode()
    {
        MenuManager.Instance.DebugToggleScreenShotMode();
    }
}
